/*
 * One room row in a stats list. SetRoom stores the room data and fills the icon, the name, the
 * power cost, the final stats value as currency, the item completion as a bar and a percentage, a
 * Guest or Serve state and the level-based room type. MarkStatus sets a separate state chosen by
 * the caller. JumpToUIRoom closes the hotel manage screen and opens the room view for the stored
 * data.
 */
using Config;
using Core;
using GameCode.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIStatsRoomItem : MonoBehaviour
    {
        [SerializeField]
        private UIStateHelper state1;
        //guest/work
        [SerializeField]
        private UIStateHelper state2;

        public Image icon;
        public Text roomName;

        public Text powerCost;
        public Text money;
        public Text completionValue;
        public SlicedFilledImage completionBar;

        public Text guestRoomType;

        private RoomData _roomData;

        void Awake()
        {
        }

        public void SetRoom(RoomData room)
        {
            _roomData = room;

            UITool.SetRoomIconImage(icon, room.Config, true);
            UITool.SetRoomName(roomName, room);

            powerCost.text = UITool.ToPowerString(room.CalcPowerCost());

            var stats = room.CalcStatsFinal();
            money.text = UITool.ToCurrencyString(stats);

            var c = room.ItemCompletion;
            // The same completion value fills the bar and the percent text; fillAmount works in
            // the range 0 to 1.
            completionBar.fillAmount = c;
            completionValue.text = UITool.ToPercentString(c);

            if (room.IsGuestRoom)
            {
                SetItemTypeStatus("Guest");
            }
            else
            {
                SetItemTypeStatus("Serve");
            }

            UITool.SetRoomNameOfLevel(guestRoomType, room.Config.level);
        }

        public void MarkStatus(string status)
        {
            state1.SetState(status);
        }

        public void SetItemTypeStatus(string type)
        {
            state2.SetState(type);
        }

        public void JumpToUIRoom()
        {
            Singleton<UIManager>.instance.CloseUI<UIHotelManage>();
            // SetRoom must have run first, or _roomData is still null here.
            UITool.OpenUIRoomWithService(DataHelper.Get(_roomData));
        }
    }
}
