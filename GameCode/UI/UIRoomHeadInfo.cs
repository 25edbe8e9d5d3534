/*
 * Fills the room header with the next open or close time, item completion, power use, service
 * time, the clean ratio for clean rooms, serve capacity and money gain. Optional rows are shown or
 * hidden by turning their parent object on or off, so the layout collapses around missing values.
 */
using Config;
using Core;
using GameCode.Data;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace GameCode.UI
{
    public class UIRoomHeadInfo : MonoBehaviour
    {
        public LocalizeStringEvent    timeTitle;
        public UnityEngine.UI.Text    roomTime;
        public UnityEngine.UI.Text    serviceTime;
        public UnityEngine.UI.Text    moneyGain;
        public UnityEngine.UI.Text    power;
        public UnityEngine.UI.Text    serviceCount;
        public UnityEngine.UI.Text    clean;
        public UnityEngine.UI.Text    itemCompletion;
        public UnityEngine.UI.Image   itemCompletionProg;
        public LocalizedString        dayEarnString;

        public void UpdateInfo(Room room)
        {
            // An open room shows when it next closes, and a closed room shows when it next opens,
            // both measured from TimeSystem.seconds.
            if (room.InOpenTime())
            {
                timeTitle.StringReference.TableEntryReference = "CloseTime";
                roomTime.text = Tools.ToHM24String(room.GetMostRecentCloseTime(TimeSystem.seconds));
            }
            else
            {
                timeTitle.StringReference.TableEntryReference = "OpenTime";
                roomTime.text = Tools.ToHM24String(room.GetMostRecentOpenTime(TimeSystem.seconds));
            }

            var completionValue = room.roomData.ItemCompletion;
            itemCompletion.text     = UITool.ToPercentString(completionValue);
            // Completion is used as a fill amount, so it is expected in the 0–1 range, and the
            // same value is formatted as a percent.
            itemCompletionProg.fillAmount = completionValue;
            
            power.text = room.GetRoomPowerCost().ToString("f0");

            // Service time and ticket time are added. When the total is not positive, the row is
            // hidden.
            var rst = room.GetRoomServiceTime() + room.GetRoomTicketTime();
            if (rst > 0)
            {
                serviceTime.SetLocalizedString("UIString", "Second",
                    s => UITool.ToTimeString(Tools.ToRealTime(rst)) + s);
                Tools.SetParentActive(serviceTime, true);
            }
            else
            {
                Tools.SetParentActive(serviceTime, false);
            }

            if (room.RoomType == RoomType.CleanRoom)
            {
                var sum = room.roomData.TotalOpenTime();
                // Total open time is divided by the service time with two decimals, for example
                // 3600 / 120 shows 30.00.
                clean.text = (sum / rst).ToString("f2");
                Tools.SetParentActive(clean, true);
            }
            else
            {
                Tools.SetParentActive(clean, false);
            }

            var config = ConfigEmployee.FindSampleOfRoom(HotelData.HotelId, room.roomId);
            if (config != null && config.serve > 0)
            {
                // Capacity is serve per worker times workers, for example 2 × 3 shows 6. Rooms
                // with no sample config or serve 0 hide the row.
                serviceCount.text = (config.serve * room.GetWorkerCount()).ToString();
                Tools.SetParentActive(serviceCount, true);
            }
            else
                Tools.SetParentActive(serviceCount, false);

            var rmg = room.GetRoomServiceMoneyGain();
            if (rmg > 0)
            {
                if (room.IsTimesGain)
                {
                    moneyGain.text = UITool.ToCurrencyString(rmg);
                }
                else if (room.IsHourGain)
                {
                    // Hourly-gain rooms append "/" and the localized dayEarnString to the amount.
                    // Per-use rooms show the amount alone.
                    moneyGain.SetLocalizedString(dayEarnString, s => UITool.ToCurrencyString(rmg) + "/" + s);
                }
                else
                {
                    Dbg.Error($"房间收益类型错误:{room}");
                }

                Tools.SetParentActive(moneyGain, true);
            }
            else
            {
                Tools.SetParentActive(moneyGain, false);
            }
        }
    }
}
