/*
 * A daily check-in window with a row of day slots and two claim buttons, one of which claims
 * double after an ad. Both buttons lead into OnChecked. It rechecks eligibility, records the
 * check-in through CheckInData with the multiplier, and updates the buttons. It then plays a coin
 * or gem flight from the claimed day's slot to the main screen's pocket.
 */
using System;
using System.Linq;
using GameCode.Data;
using GameCode.UI.CheckIn;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UICheckIn : UIController<UICheckIn>
    {
        public UICheckInSlot[] slots;
        public Button receive;
        public Button doubleReceive;

        protected override void OnAwake()
        {
            this.receive.onClick.AddListener(this.OnClickReceive);
            this.doubleReceive.onClick.AddListener(this.OnClickDoubleReceive);
            // The localized label is formatted with 2 as the multiplier shown to the player.
            UITool.SetLocalizedString(this.doubleReceive.GetComponentInChildren<Text>(), "UIString", "Video/Double",
                s => string.Format(s, 2.ToString()));
        }

        /// <summary>
        /// Passes focus changes on, so the main screen's currency pocket is brought forward
        /// together with this window.
        /// </summary>
        protected override void OnFocus(bool focus) => UIController<UIMain>.Instance.BringPocket2Front(focus);

        protected override void OnOpen()
        {
            this.UpdateSlotsState();
            this.UpdateCheckInState();
        }

        private void OnClickDoubleReceive()
        {
            // The doubled claim happens only through the ad callback.
            UITool.ShowAd("daily_rewardx2", this.OnDoubleAdReward);
        }

        private void OnDoubleAdReward()
        {
            this.OnChecked(2f);
        }

        private void OnClickReceive()
        {
            this.OnChecked();
        }

        private void OnChecked(float x = 1f)
        {
            // Every claim path passes this guard, so neither button can claim while CheckInData
            // refuses.
            if (!SingleSaveData<CheckInData>.Data.CanCheckIn())
                return;
            Config.PlayerItem playerItem = SingleSaveData<CheckInData>.Data.CheckIn(x);
            UITool.ShowUIStringToast("ReceiveSuccessfully", true);
            this.UpdateCheckInState();
            // The slot is looked up by CheckInData's day as it stands after CheckIn.
            UICheckInSlot slot = this.FindSlot(SingleSaveData<CheckInData>.Data.day);
            if (!((UnityEngine.Object) slot != (UnityEngine.Object) null))
                return;
            slot.UpdateState();
            if (playerItem == null)
                return;
            // Only coin and gem rewards get a collection effect; other item types just update the
            // slot.
            switch (playerItem.type)
            {
                case Config.PlayerItemType.Coin:
                    UITool.CoinCollectFx((Vector2) slot.transform.position,
                        UIController<UIMain>.Instance.pocket);
                    break;
                case Config.PlayerItemType.Gems:
                    UITool.GemsCollectFx((Vector2) slot.transform.position,
                        UIController<UIMain>.Instance.pocket);
                    break;
            }
        }

        private void UpdateCheckInState()
        {
            if (SingleSaveData<CheckInData>.Data.CanCheckIn())
            {
                this.receive.gameObject.SetActive(true);
                this.doubleReceive.gameObject.SetActive(true);
            }
            else
            {
                this.receive.gameObject.SetActive(false);
                this.doubleReceive.gameObject.SetActive(false);
            }
        }

        private void UpdateSlotsState()
        {
            foreach (UICheckInSlot slot in this.slots)
                slot.UpdateState();
        }

        private UICheckInSlot FindSlot(int day)
        {
            foreach (UICheckInSlot slot in this.slots)
            {
                if (slot.day == day)
                    return slot;
            }

            // A day at or past the configured last day index falls back to the last slot; any
            // other unmatched day yields null, and OnChecked stops there.
            if (day >= Config.ConfigCheckIn.LastDayIndex())
                return this.slots.Last<UICheckInSlot>();
            return (UICheckInSlot) null;
        }
    }
}
