/*
 * Fills one row of the power usage list from a room: its icon, name, description and the power the
 * room costs.
 */
using GameCode.Data;
using UnityEngine;

namespace GameCode.UI
{
    public class UIPowerRoomUsageItem : MonoBehaviour
    {
        public UnityEngine.UI.Image roomIcon;
        public UnityEngine.UI.Text  roomName;
        public UnityEngine.UI.Text  roomDesc;
        public UnityEngine.UI.Text  powerCost;

        public void SetItem(Room room)
        {
            UITool.SetRoomIconImage(roomIcon, room.Config, true);
            // The name is blanked before SetRoomName writes it, so nothing from the row's previous
            // pooled use stays if that call leaves the text unset.
            roomName.text = string.Empty;
            UITool.SetRoomName(roomName, room.roomData);
            roomDesc.text = room.Config.desc;
            powerCost.text = UITool.ToPowerString(room.GetRoomPowerCost());
        }
    }
}
