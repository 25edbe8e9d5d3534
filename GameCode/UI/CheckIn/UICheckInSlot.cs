/*
 * Shows one day's slot in the check-in list, keyed by its day number. Start fills the day label,
 * reward icon and reward amount from the ConfigCheckIn entry for that day. UpdateState, called
 * from outside, sets the slot to "Checked" or "Idle" by comparing its day with the player's
 * current check-in day. Awake must have fetched the UIStateHelper before UpdateState runs.
 */
using System.Diagnostics.CodeAnalysis;
using Config;
using Core;
using GameCode.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI.CheckIn
{
    public class UICheckInSlot : MonoBehaviour, IDictListEntry, IDictListEntry<int>
    {
        public int day;
        
        public Text dayIndex;
        public Image icon;
        public GameObject num;
        
        // Idle:未签到
        // Checked:已签到
        
        private UIStateHelper _state;
        public bool Checked { get; private set; }

        private void Awake()
        {
            _state = GetComponent<UIStateHelper>();
        }

        private void Start()
        {
            var data = ConfigCheckIn.FindOfDay(day);
            SetDayIndex();
            SetRewardIcon(data.Reward);
            UITool.SetPrice(num, data.Reward);
        }

        private void SetDayIndex()
        {
            // Every day before the last gets a numbered label; the last slot shows the "more days"
            // text because it also stands for every later day.
            if (day < ConfigCheckIn.LastDayIndex())
            {
                dayIndex.SetLocalizedString("UIString", "CheckIn/DayIndex", s=> string.Format(s, day.ToString()));
            }
            else
            {
                dayIndex.SetLocalizedString("UIString", "CheckIn/MoreDay");    
            }
        }

        private void SetRewardIcon(PlayerItem item)
        {
            var type = item.type;

            if (PlayerItemUtility.IsBagItemType(type))
            {
                var bg = ConfigBagItem.FindOfId(item.id);
                icon.SetImageSprite(AssetHelper.PlayerItemIcon(bg.res));
            }
            else if (type == PlayerItemType.Coin)
            {
                icon.SetImageSprite(AssetHelper.UIAtlas("CheckInCoin"));
            }
            else if(type == PlayerItemType.Gems)
            {
                // 100 or more gems uses the larger gem picture, so 120 shows SGems_3 and 50 shows
                // SGems_2.
                icon.SetImageSprite(item.num >= 100 ? AssetHelper.UIAtlas("SGems_3") : AssetHelper.UIAtlas("SGems_2"));
            }
        }
        
        // 每个天数保证只有一个会显示终结天数的换皮
        public void UpdateState()
        {
            var today = CheckInData.Data.day;
            var lastDayIndex = ConfigCheckIn.LastDayIndex();
            if (day > today)
            {
                UpdateState(false);
            }
            else
            {
                // Once today reaches the last day, that slot shows Idle while a check-in is open
                // and Checked after it; with last day 7 and today 9 it turns Idle again whenever a
                // new check-in becomes available.
                if (today >= lastDayIndex && day == lastDayIndex)
                {
                    UpdateState(!CheckInData.Data.CanCheckIn());
                }
                else
                {
                    UpdateState(true);    
                }        
            }
        }
        
        private void UpdateState(bool check)
        {
            Checked = check;
            _state.SetState(check ? "Checked" : "Idle");
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public int DictKey => day;
    }
}
