/*
 * Shows the current or upcoming activity on the main screen: a hotel icon, a title, a countdown,
 * an enter button, and a fold toggle that slides the panel sideways. OnOpen subscribes to
 * ActivityManager updates. Each update swaps which countdown observable feeds SetTimeSecond, which
 * pushes into a ReactiveSecond whose stream rewrites the remaining-time text in OnTimeChange. Both
 * subscriptions made in OnOpen are tied to the game object's lifetime. The countdown subscription
 * is held separately so the next update can dispose it.
 */
using System;
using Core;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIActivityButton : MonoBehaviour
    {
        public Text title;
        public Image hotelIcon;
        public Text timeLabel;
        public Text timeLeft;
        public Button button;
        public LocalizedString enter;
        public Button fold;
        private UIStateHelper _state;
        /// <summary>
        /// Holds "Fold" or "Unfold"; null until OnOpen sets it.
        /// </summary>
        private string _foldStatus;
        private const string Fold = "Fold";
        private const string Unfold = "Unfold";
        /// <summary>
        /// Subscription to the countdown of whichever activity is shown; replaced on every activity
        /// update.
        /// </summary>
        private IDisposable _activityTimeWatcher;
        private ReactiveSecond _timeSecond;
        /// <summary>
        /// Last displayed span, used to skip redundant text writes.
        /// </summary>
        private TimeSpan _lastTime;

        private void Awake()
        {
            this._timeSecond = new ReactiveSecond();
            this._state = this.GetComponent<UIStateHelper>();
            this.button.onClick.AddListener(this.OnClickButton);
            this.fold.onClick.AddListener(this.OnClickFold);
        }

        public void OnOpen()
        {
            this.UpdateHotelIcon();
            // Opens unfolded without animation, so the panel is in place at once.
            this.SetFoldButtonStatus("Unfold", true);
            this._timeSecond.second.Subscribe(this.OnTimeChange)
                .AddTo(this.gameObject);
            ClassSingleton<ActivityManager>.instance.ActivityUpdate
                .Subscribe(this.OnActivityUpdate)
                .AddTo(this.gameObject);
        }

        private void OnClickFold()
        {
            // Any other value, including null before OnOpen, leaves the button inert.
            switch (this._foldStatus)
            {
                case "Fold":
                    this.SetFoldButtonStatus("Unfold");
                    break;
                case "Unfold":
                    this.SetFoldButtonStatus("Fold");
                    break;
            }
        }

        private void SetFoldButtonStatus(string status, bool immediate = false)
        {
            RectTransform panel = this.GetComponent<RectTransform>();
            Image foldImage = this.fold.GetComponent<Image>();
            RectTransform rectTransform = this.hotelIcon.rectTransform;
            switch (status)
            {
                case "Fold":
                    // Mirroring the arrow horizontally flips its direction for the folded state.
                    foldImage.transform.localScale = new Vector3(-1f, 1f, 1f);
                    if (immediate)
                    {
                        panel.anchoredPosition = new Vector2(-panel.sizeDelta.x,
                            panel.anchoredPosition.y);
                        rectTransform.anchoredPosition = new Vector2(40f, rectTransform.anchoredPosition.y);
                        break;
                    }

                    // The animated fold slides the panel left by half its width over 0.2 s and
                    // moves the icon to x 40; a 300-wide panel goes to -150.
                    double foldedX = (double) -panel.sizeDelta.x / 2.0;
                    panel.DOAnchorPosX((float) foldedX, 0.2f);
                    rectTransform.DOAnchorPosX(40f, 0.2f);
                    break;
                case "Unfold":
                    foldImage.transform.localScale = new Vector3(1f, 1f, 1f);
                    if (immediate)
                    {
                        panel.anchoredPosition = new Vector2(0.0f, panel.anchoredPosition.y);
                        rectTransform.anchoredPosition = new Vector2(-80f, rectTransform.anchoredPosition.y);
                        break;
                    }

                    panel.DOAnchorPosX(0.0f, 0.2f);
                    rectTransform.DOAnchorPosX(-80f, 0.2f);
                    break;
            }

            this._foldStatus = status;
            // The status string doubles as the state name passed to the state helper.
            this._state.SetState(status);
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        private void UpdateHotelIcon()
        {
            // The current activity's hotel takes precedence; with neither a current nor a next
            // activity the icon is left as it was.
            if (ClassSingleton<ActivityManager>.instance.HasActivity)
                UITool.SetHotelIconImage(this.hotelIcon, ClassSingleton<ActivityManager>.instance.CurrActivity.Value.config
                    .mapId);
            else
            {
                if (!ClassSingleton<ActivityManager>.instance.HasNextActivity)
                    return;
                UITool.SetHotelIconImage(this.hotelIcon, ClassSingleton<ActivityManager>.instance.NextActivity.Value.config
                    .mapId);
            }
        }

        private void SetTimeSecond(int second) => this._timeSecond.SetTime(second);

        private void OnTimeChange(int second)
        {
            TimeSpan timeSpan = Tools.Seconds2Format2(second);
            // Only a change in the converted span rewrites the text, so successive seconds that
            // map to the same span cost nothing.
            if (this._lastTime == timeSpan)
                return;
            this.timeLeft.text = Tools.Seconds2Localized2(timeSpan);
            this._lastTime = timeSpan;
        }

        private void OnClickButton()
        {
            // Nothing happens without a running activity, or when its hotel is already the one in
            // HotelData.
            if (!ClassSingleton<ActivityManager>.instance.HasActivity)
                return;
            int enterMapId = ClassSingleton<ActivityManager>.instance.CurrActivity.Value.config.mapId;
            if (enterMapId == Data.HotelData.HotelId)
                return;
            // Asks for confirmation with a localized message and a localized OK title; confirming
            // starts the activity's hotel through Game.StartHotelRightNow.
            UIMessage.ShowAsDouble(
                message =>
                {
                    UITool.GetLocalizedText("UIMain", "Activity/Enter",
                        s => message.SetMessage(s));
                    UITool.OnLocalizedText(this.enter,
                        s => message.SetOkButtonTitle(s));
                }, () => Singleton<Game>.instance.StartHotelRightNow(enterMapId, true), null);
        }

        private void OnActivityUpdate(ActivityManager activity)
        {
            // The previous countdown subscription is dropped first, so only the shown activity
            // drives the timer.
            this._activityTimeWatcher?.Dispose();
            if (activity.HasActivity)
            {
                // The enter button is disabled when the current activity's hotel is already
                // active.
                if (activity.CurrActivity.Value.IsCurrHotel())
                    this.button.interactable = false;
                else
                    this.button.interactable = true;
                UITool.SetLocalizedString(this.title, "UIMain", "Activity/Current");
                UITool.SetLocalizedString(this.timeLabel, "UIMain", "Activity/TimeLeft");
                this._activityTimeWatcher = activity.CurrActivity.Value.timeLeft.second
                    .Subscribe(this.SetTimeSecond);
            }
            else if (activity.HasNextActivity)
            {
                if (activity.NextActivity.Value.StarLack)
                {
                    // Lacking stars hides the whole button; returning here skips the reactivation
                    // at the end, and no countdown is subscribed.
                    Utility.SetActiveIf(this.gameObject, false);
                    return;
                }

                // An upcoming activity that has not opened yet counts down to its opening;
                // otherwise no countdown is subscribed and the time label keeps its earlier text.
                if (activity.NextActivity.Value.NotNow)
                {
                    UITool.SetLocalizedString(this.timeLabel, "UIMain", "Activity/TimeOpen");
                    this._activityTimeWatcher = activity.NextActivity.Value.time.second
                        .Subscribe(this.SetTimeSecond);
                }

                // An upcoming activity cannot be entered yet.
                this.button.interactable = false;
                UITool.SetLocalizedString(this.title, "UIMain", "Activity/Next");
            }

            // Reached for a current activity, for a shown upcoming one, or when neither exists, in
            // which case only visibility changes.
            Utility.SetActiveIf(this.gameObject, true);
        }
    }
}
