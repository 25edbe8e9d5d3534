/*
 * Shows a room's employee page: the first employee config for the room supplies the name, serve
 * count and salary texts, and the room's hired list sets the hire and fire buttons and the total
 * salary. One pooled avatar is drawn per config entry into the member grid, and each is tinted by
 * whether that entry is hired. The avatar pool is created in Awake, so ShowRoomEmployees must run
 * after it.
 */
using Coffee.UIEffects;
using Config;
using Core;
using GameCode.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIHireAndFire : MonoBehaviour
    {
        public Text       employeeName;
        public Text       serveCount;
        public Text       salary;
        public Text       totalSalary;
        public Text       hirePrice;
        public Button     hireButton;
        public Button     fireButton;
        public GridLayoutGroup memberGrid;
        public GameObject avatarPrefab;
        public    Color avatarColor; //颜色

        private ComponentPool<UnityEngine.Transform> _avatarPool;

        public Room Room { get; private set; }

        private void Awake()
        {
            // Avatars are pooled rather than rebuilt, so each refresh recycles and respawns them
            // instead of destroying objects.
            _avatarPool = new ComponentPool<UnityEngine.Transform>(32);
        }

        public UnityEngine.Transform SpawnItem()
        {
            return _avatarPool.Spawn(avatarPrefab.transform, memberGrid.transform, false);
        }

        public void Clear()
        {
            _avatarPool.RecycleAll();
        }

        /// <summary>
        /// Each call fully rebuilds the page: the avatars are recycled first, so calling it again
        /// after a hire or fire leaves no stale avatars.
        /// </summary>
        public void ShowRoomEmployees(Room room)
        {
            Clear();

            Room = room;
            var configEmployees = ConfigEmployee.FindOfRoom(HotelData.HotelId, room.roomId);
            if (configEmployees.Count > 0)
            {
                var employeeConfig = configEmployees[0];
                employeeName.text = employeeConfig.name;

                // The serve count scales with staffing, for example serve 4 with 2 workers shows
                // 8.
                serveCount.text   = (employeeConfig.serve * Room.GetWorkerCount()).ToString();
                salary.text       = UITool.ToCurrencyString(employeeConfig.salary);
            }
            else
            {
                // With no configs the texts keep their old values, hiring is disabled because 0 <
                // 0 is false, and no avatars are spawned.
                Dbg.ErrorT(this, "房间雇员配置未找到,房间:" + room.roomId);
            }

            var hired = room.roomData.employees;

            // Hiring stays possible while fewer are hired than configured. For example, with 3
            // configs and 1 hired, both buttons show, and 3 avatars appear with 1 tinted.
            var enableHire = hired.Count < configEmployees.Count;
            if (enableHire)
            {
                // The price shown is for the next employee that room data would pick from the
                // config list, not the first entry.
                var newConfig = room.roomData.NewEmployeeConfig(configEmployees);
                hirePrice.text = UITool.ToCurrencyString(newConfig.hireCost);
            }

            var sum = room.roomData.CalcSalary();
            totalSalary.text = UITool.ToCurrencyString(sum);

            hireButton.gameObject.SetActive(enableHire);
            fireButton.gameObject.SetActive(hired.Count > 0);

            for (var i = 0; i < configEmployees.Count; i++)
            {
                var item       = configEmployees[i];
                var memberItem = SpawnItem();


                // An avatar counts as hired when room data has an employee with this config id.
                var hiredEmployee = room.roomData.FindEmployee(item.id) != null;
                SetMemberAvatarStatus(memberItem, hiredEmployee);

                UITool.SetEmployeeIconImage(memberItem.Find("Image").GetComponent<Image>(), item.job);
            }
        }

        /// <summary>
        /// Hired avatars take avatarColor with every UIEffect in their children turned off. Unhired
        /// ones go back to white with the effects on, so a reused avatar is always reset.
        /// </summary>
        public void SetMemberAvatarStatus(Transform target, bool hired)
        {
            target.GetComponent<Image>().color = hired ? avatarColor : Color.white;
            var uiEffects = target.GetComponentsInChildren<UIEffect>();
            foreach (var uiEffect in uiEffects)
            {
                uiEffect.enabled = !hired;
            }
        }
    }
}
