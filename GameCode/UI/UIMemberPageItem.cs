/*
 * List row for one job room on the hotel management screen. UpdateStatus reads the assigned Room
 * and fills the staff count, job icon, salaries and an Open or Close state. Turning the row's
 * toggle on reports the row to its Owner. Room must be set before UpdateStatus runs, and Owner
 * before OnSelected runs.
 */
using Config;
using GameCode.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIMemberPageItem : MonoBehaviour
    {
        public Text jobName;
        public Text hourSalary;  // 小时工资
        public Text daySalary;   // 日工资
        public Text count;       // 服务员数量
        public Image jobIcon;

        private UIStateHelper _animator;

        public Toggle Toggle
        {
            get;
            set;
        }

        public Room Room
        {
            get;
            set;
        }

        public UIHotelManage Owner
        {
            get;
            set;
        }

        private void Awake()
        {
            _animator = GetComponent<UIStateHelper>();
            Toggle = GetComponentInChildren<Toggle>();
        }

        private void OnDisable()
        {
            // Clears the selection when the row is hidden, so the toggle starts off next time.
            Toggle.isOn = false;
        }

        public void SetStatus(string status)
        {
            _animator.SetState(status);
        }

        public void UpdateStatus()
        {
            var room = Room;
            var datas = ConfigEmployee.FindOfRoom(HotelData.HotelId, room.roomId);
            // A room with no employee configs leaves the row's texts and state as they were.
            if (datas.Count <= 0)
            {
                return;
            }
            var workerCount = room.roomData.EmployeeCount;
            // Capacity is the number of employee configs for the room, for example "2/3" with two
            // workers and three configs.
            count.text = workerCount + "/" + datas.Count;

            UITool.SetEmployeeIconImage(jobIcon, (JobType)room.Config.job);

            var employeeConfig = datas[0];
            jobName.text = room.roomData.Config.name;
            // The hourly text uses the first config's salary, while the daily figure is computed
            // by the room data.
            hourSalary.text = UITool.ToCurrencyString(employeeConfig.salary);
            daySalary.text = UITool.ToCurrencyString(room.roomData.CalcSalary());

            SetStatus(room.Unlocked ? "Open" : "Close");
        }

        public void OnSelected(bool active)
        {
            // Only a selection is reported; turning the toggle off does nothing.
            if (active)
            {
                Owner.OnJobRoomSelected(this);
            }
        }
    }
}
