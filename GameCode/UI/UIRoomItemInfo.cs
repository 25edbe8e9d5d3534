/*
 * The item detail panel under the room grid. SetItem shows an item's icon, level, power, money and
 * time with the change to the next level, then sets the level-up button's state and cost. While
 * the item is rented, it also runs a countdown bar from the rent timer. Subscriptions to the cost
 * type and the rent timer are owned here and disposed on a new item or on disable, and OnInit must
 * run first to wire the buttons and cache references.
 */
using System;
using Config;
using Core;
using GameCode.Data;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIRoomItemInfo : MonoBehaviour
    {
        public Image icon;
        public Text  level;
        public Text  itemName;
        public Text  desc;

        public GameObject levelUpCost;
        
        public Text upgradePowerCost;

        public Text  time;
        public Text  power;
        public Text  money;
        public Button  levelUpButton;

        public Button        videoRentButton;
        public Text         rentTime;
        public SlicedFilledImage      rentFill;

        private UIStateHelper  _state;
        private StateMaster    _levelUpButtonState;
        private IDisposable    _levelUpWatcher;

        private Color _itemIconColor;

        private RoomItem Item { get; set; }
        private UIRoom UIRoom { get; set; }

        private void Awake()
        {
        }

        private void OnClickVideoRent()
        {
            // The ad is shown only when TryRent allows it; rental starts only after the ad
            // callback. A refusal that TryRent throws (no power left) is shown as a toast.
            try
            {
                if (!Item.TryRent()) return;
            }
            catch (HException e)
            {
                UITool.ShowToastException(e);
                return;
            }
            UITool.ShowAd("Video_ItemRent", () =>
            {
                Item.StartRent(data =>
                {
                    UIRoom.UpdateRoomItem(Item);
                    SetItem(Item);
                });
            });
        }

        private const string LevelUp     = "LevelUp";
        private const string LevelMax    = "LevelMax";
        private const string LevelNot    = "LevelNot";

        /// <summary>
        /// The next level's power cost subtracted from the current one, so a negative value means
        /// levelling up draws more power. It is set in UpdateItemInfo and read by the button state.
        /// </summary>
        private int _powerCostUp;

        /// <summary>
        /// Holds the rent timer's subscriptions and is replaced on each button-state refresh.
        /// </summary>
        private CompositeDisposable _rentTime;

        private void OnDisable()
        {
            ClearLevelUpSubscriber();
            ClearRentTimer();
        }

        private void ClearLevelUpSubscriber()
        {
            _levelUpWatcher?.Dispose();
            _levelUpWatcher = null;
        }

        private void ClearRentTimer()
        {
            _rentTime?.Dispose();
            _rentTime = null;
        }

        public void OnInit()
        {
            UIRoom = GetComponentInParent<UIRoom>();
            _state = GetComponent<UIStateHelper>();
            _levelUpButtonState = levelUpButton.GetComponent<StateMaster>();
            levelUpButton.onClick.AddListener(OnClickLevelUpItem);
            videoRentButton.onClick.AddListener(OnClickVideoRent);
            // The icon's inspector color is cached here as the gem-item tint and restored by
            // UpdateItemInfo.
            _itemIconColor = icon.color;
        }

        private void UpdateLevelUpButtonState()
        {
            var inRent = Item.ItemData.InRent(out _);

            // 租赁状态下用租赁配置升级
            var upConfig = inRent ? Item.ItemConfig.PrevLevel : Item.ItemConfig;
            
            // Power counts as low only when the upgrade adds demand. For example, a cost of 10
            // going to 15 gives _powerCostUp -5, so IsLowPower is asked about 5 more.
            var powerLow = _powerCostUp < 0f && HotelData.Data.IsLowPower(-_powerCostUp);
            
            // While renting, the cost comes from the previous-level config, since the item runs at
            // its rented level.
            var cost = Item.ItemData.GetLevelUpCost(upConfig);
            
            var baseCost = upConfig.levelUpCost;

            // The button is enabled only if the cost type can cover the cost and the power is not
            // low.
            var enough = upConfig.costType.EnoughCost(cost) && !powerLow;
            
            var stateStr = enough ? LevelUp : LevelNot;
            
            _levelUpButtonState.SetState(enough ? "Ok" : "No");

            // With no discount only the base price shows. Otherwise the discounted price shows
            // green at 80% size, followed by the struck-through base price.
            if (Mathf.Approximately(cost, baseCost))
            {
                UITool.SetPrice(levelUpCost, upConfig.costType, baseCost);
            }
            else
            {
                UITool.SetPrice(levelUpCost, upConfig.costType,
                    $"<color=green><size=80%>{UITool.ToString(upConfig.costType, cost)} <color=white><size=100%><s>{UITool.ToString(upConfig.costType, baseCost)}</s>" );
            }
            
            upgradePowerCost.gameObject.SetActive(powerLow);
            
            if(powerLow)
                upgradePowerCost.text = UITool.ToPowerString(-_powerCostUp);

            _state.SetState(stateStr);

            // The old timer subscriptions are disposed before new ones are made, so repeated
            // refreshes never stack countdowns.
            _rentTime?.Dispose();

            if (inRent)
            {
                _rentTime = new CompositeDisposable();
                // When the rent timer completes, this method runs again, finds no active rent and
                // hides the bar.
                Item.ItemData.rent.Time.SetOnComplete(UpdateLevelUpButtonState).AddTo(_rentTime);
                Item.ItemData.rent.Time.second
                    .Subscribe(seconds =>
                    {
                        rentTime.text = Tools.Seconds2Localized2(seconds);
                        // The fill is seconds over rent length, for example 30 of 120 gives 0.25.
                        rentFill.fillAmount = (float)seconds / Item.ItemData.rent.Length;
                    })
                    .AddTo(_rentTime);
            }
            
            SetRentState(inRent);
        }

        private void SetRentState(bool rented)
        {
            Tools.SetParentActive(rentFill, rented);
            // The rent button shows only when the item is not rented and its data allows renting.
            videoRentButton.gameObject.SetActive(!rented && Item.ItemData.Rentable);
        }

        private void UpdateItemInfo(RoomItem item)
        {   
            UITool.SetRoomItemIconImage(icon, item.ItemIconType);
            icon.color = item.ItemConfig.costType == PlayerItemType.Gems ? _itemIconColor : Color.white;
            level.text = item.ItemData.level.ToString();
            itemName.text = item.ItemConfig.name;
            desc.text = item.ItemConfig.desc;

            var type = item.ItemConfig.gainType;

            var powerCost = item.ItemConfig.powerCost;
            var gain = item.ItemConfig.gain;

            var next = item.ItemConfig.Next();

            // At max level, when there is no next config, both deltas stay 0 and the texts show
            // only the base value.
            var gainUp = 0f;
            _powerCostUp = 0;
            if (next != null)
            {
                gainUp = next.gain - gain;
                _powerCostUp = powerCost - next.powerCost;
            }

            if (item.Owner.RoomType == RoomType.PowerRoom)
            {
                power.text = GetGainString(item.ItemConfig.gain, gainUp, GainType.Power);
            }
            else
            {
                // revert flips the sign shown for power use. A cost of 10 going to 15 gives -5,
                // which shows as "10+5" in red.
                power.text       = GetGainString(powerCost, _powerCostUp, GainType.Power, "", true);
            }

            if (type == GainType.Money || type == GainType.TicketMoney)
            {
                if (item.Owner.IsHourGain)
                {
                    // Hourly-gain rooms show a daily figure, for example gain 3 with up 1 shows
                    // 72+24.
                    money.text = GetGainString(gain * 24, gainUp * 24, GainType.Money, "");
                }
                else if (item.Owner.IsTimesGain)
                {
                    money.text = GetGainString(gain, gainUp, GainType.Money, "");
                }
                else
                {
                    Dbg.ErrorT(this, $"房间收益类型错误: {item.Owner}");
                }

                Tools.SetParentActive(money, true);
            }
            else
            {
                Tools.SetParentActive(money, false);
            }

            if (type == GainType.Time || type == GainType.TicketTime)
            {
                // Gain and its change are converted to real time first, and the localized "Second"
                // word is passed as the suffix.
                time.SetLocalizedString("UIString", "Second", s => GetGainString(Tools.ToRealTime(gain), Tools.ToRealTime(gainUp), GainType.Time, s));
                Tools.SetParentActive(time, true);
            }
            else
            {
                Tools.SetParentActive(time, false);
            }
        }

        public void SetItem(RoomItem item)
        {
            Item = item;
            // The subscriptions from the previous item are dropped before the new one is drawn, so
            // no old callbacks fire on it.
            ClearLevelUpSubscriber();
            ClearRentTimer();

            UpdateItemInfo(item);

            videoRentButton.gameObject.SetActive(false);

            // Max-level items that are not rented go straight to LevelMax with no subscription.
            // Rented items always take the level-up path.
            if (!item.ItemData.InRent() && item.ItemConfig.IsMaxLevel)
            {
                _state.SetState(LevelMax);
            }
            else
            {
                UpdateLevelUpButtonState();
                // The button state is re-evaluated whenever the cost type's stream fires, until
                // the item changes or the panel is disabled.
                _levelUpWatcher = item.ItemConfig.costType.Subscribe(UpdateLevelUpButtonState);
            }
        }

        /// <summary>
        /// The base value is always colored. A non-zero change adds a sign and the absolute change,
        /// green when positive and red when negative, and revert swaps the sign character but not
        /// the color.
        /// </summary>
        string GetGainString(float baseValue, float gain, GainType type, string suffix = "", bool revert = false)
        {
            string gainString =  UITool.GetGainString(baseValue, type);
            string gainUpStr =  UITool.GetGainString(Mathf.Abs(gain), type);

            if (gain == 0f)
            {
                return "<color=#5464F3>" + gainString + suffix + "</color>";
            }
            if (gain > 0f)
            {
                var c = revert ? "-" : "+";
                return "<color=#5464F3>" + gainString + suffix + "</color>" + c + "<color=#14a598>" + gainUpStr + suffix + "</color>";
            }
            if (gain < 0f)
            {
                var c = revert ? "+" : "-";
                return "<color=#5464F3>" + gainString + suffix + "</color>" + c + "<color=#FF0000>" + gainUpStr + "</color>";
            }

            return string.Empty;
        }

        private void OnClickLevelUpItem()
        {
            // For a rented item the level button buys the rental instead of upgrading.
            if (Item.ItemData.InRent())
            {
                UIRoom.OnClickBuyRentedItem(Item);
                return;
            }

            UIRoom.OnClickRoomItemLevelUp(Item);
        }
        
        const string BaseValueColor = "#5464F3";
        const string GreenColor     = "#14a598";
        const string RedColor       = "#FF0000";
    }
}
