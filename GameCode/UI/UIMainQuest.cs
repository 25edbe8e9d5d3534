/*
 * Popup for the current step quest. OnOpen reads HotelData.Quest.StepQuest, throws if there is
 * none, and shows the quest's description, reward and progress. A completed quest shows the
 * receive button, and an unfinished one shows the jump button instead. Receiving directly, or
 * after a rewarded ad, ends the quest with a multiplier, starts its tutorial, plays the coin
 * effect and closes. Jump closes only when UIQuestItem.JumpQuest reports it navigated.
 * OnClickClose keeps the popup open while the quest is completed, so the reward has to be received
 * first.
 */
using Config;
using Core;
using GameCode.Data;
using SDK;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIMainQuest : UIController<UIMainQuest>
    {
        public Text desc;
        public GameObject reward;
        public Button video;
        public Button receive;
        public SlicedFilledImage fill;
        public TMPro.TextMeshProUGUI fillNumber;
        public Button jump;
        private ConfigQuest.Data Current { get; set; }

        protected override void OnAwake()
        {
            video.onClick.AddListener(OnClickVideo);
            receive.onClick.AddListener(OnClickReceive);
            jump.onClick.AddListener(OnJumpQuest);
            // The format placeholder in the video label is filled with the configured ad
            // multiplier.
            UITool.SetLocalizedString(
                video.GetComponentInChildren<Text>(), 
                "UIString", 
                "Video/Double", 
                s => string.Format(s, ConfigVariable.GetQuestVideoX().ToString()));
        }

        private void OnJumpQuest()
        {
            if (UIQuestItem.JumpQuest(Current))
            {
                Close();
            }
        }

        private void OnClickReceive()
        {
            OnReceiveReward();
        }

        private void OnClickVideo()
        {
            UITool.ShowAd("task_rewardx2", OnWatchVideoSuccess);
        }

        private void OnWatchVideoSuccess()
        {
            OnReceiveReward(ConfigVariable.GetQuestVideoX());
        }

        /// <summary>
        /// x stays 0 for a plain receive, and the ad path passes ConfigVariable.GetQuestVideoX().
        /// Current is read before Close, so the quest id used is the one shown.
        /// </summary>
        private void OnReceiveReward(float x = 0)
        {
            DataHelper.EndQuest(Current.id, x);
            ClassSingleton<GuideSystem>.Instance.StartTutorialQuest(Current.id);
            UIMain.PlayCoinBlowFx();
            Close();
        }

        protected override void OnOpen()
        {
            Current = HotelData.Quest.StepQuest.Value;
            if (Current == null)
            {
                throw new System.Exception("NoCurrentQuest");
            }

            desc.text = Current.desc;
            UITool.SetPrice(reward, Current.Reward);
            var completed = HotelQuest.IsCompleted(Current.id, out _);
            receive.SetParentActive(completed);
            jump.gameObject.SetActive(!completed);
            (float, float) progress = QuestSystem.GetProgress(Current);
            SetQuestProgress(progress.Item1, progress.Item2);
        }
        private void SetQuestProgress(float value, float max)
        {
            // Clamp01 keeps the bar full when progress overshoots: 12 of 10 fills completely while
            // the text still reads "12 / 10".
            fill.fillAmount = Mathf.Clamp01(value / max);
            // "f0" rounds to whole numbers, so 2.6 is shown as "3".
            fillNumber.text = value.ToString("f0") + " / " + max.ToString("f0");
        }

        public void OnClickClose()
        {
            // A completed quest blocks this close path. Only a missing quest or an unfinished one
            // lets the popup close.
            if (Current == null || !HotelQuest.IsCompleted(Current.id))
            {
                Close();
            }
        }
    }
}
