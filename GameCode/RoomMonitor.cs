/*
 * Text display on a room that shows a count, open state, next opening time or a closed mark, in
 * green or red. SetNumber and SetRoomStatus do nothing until a TextMeshPro is assigned; the other
 * setters write to it directly.
 */
using Config;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode
{
    public class RoomMonitor : MonoBehaviour
    {
        public TextMeshPro message;

        private void Start()
        {
            WarmUp();
        }

        public void WarmUp()
        {
            // Switching the text object off and on re-runs its enable path at start.
            message.gameObject.SetActive(false);
            message.gameObject.SetActive(true);
        }

        private bool IsSetup()
        {
            return message != null;
        }

        public void SetText(string text, Color color)
        {
            message.text = text;
            message.color = color;
        }

        public void SetNumber(int num)
        {
            if (!IsSetup())
            {
                return;
            }
            // Zero or negative shows red and positive shows green, e.g. 3 free slots shows a green
            // 3.
            SetText(num.ToString(), num <= 0 ? Color.red : Color.green);
        }

        public void SetOpen()
        {
            SetText("OPEN", Color.green);
        }

        public void SetOpenTime(string time)
        {
            SetText(time, Color.red);
        }

        public void SetX()
        {
            SetText("X", Color.red);
        }

        public void Set0()
        {
            SetText("0", Color.red);
        }

        public void SetRoomStatus(Room room, Room.CloseReason reason)
        {
            if (!IsSetup())
            {
                return;
            }
            // Open takes precedence over any reason. Otherwise CloseTime shows the next opening
            // time as 24-hour text, NoWorker shows X and NoPlace shows 0; any other reason leaves
            // the previous text.
            if (room.Status == RoomStatus.Open)
            {
                SetOpen();
            }
            else if (reason == Room.CloseReason.CloseTime)
            {
                SetOpenTime(room.roomData.NextOpenTime(TimeSystem.seconds).ToHM24String());
            }
            else if (reason == Room.CloseReason.NoWorker)
            {
                SetX();
            }
            else if (reason == Room.CloseReason.NoPlace)
            {
                Set0();
            }
        }
    }
}
