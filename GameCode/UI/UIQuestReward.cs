/*
 * Reward dialog shared by quests and achievements. Callers configure it through AsQuest or
 * AsAchievement, or by setting RewardData, which picks the description, reward display and state.
 * Receiving ends a Complete quest through DataHelper.EndQuest with multiplier 0, or RewardX after
 * an ad. For a Complete achievement it ends the achievement and broadcasts it through Telecaster,
 * so matching UIAchievementItem rows switch to End. Close passes OnClosed to CloseUI, which asks
 * QuestSystem or AchievementSystem to notify completed items, depending on which data is set.
 * OnClose clears all three data properties.
 */
using System;
using Config;
using Core;
using GameCode.Data;
using SDK;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIQuestReward : UIController<UIQuestReward>
    {
        public Text desc;

        public GameObject reward;

        public Button receiveButton;

        public Button video;

        public QuestData QuestData { get; set; }
        public AchievementData AchievementData { get; set; }
        public PlayerItem RewardData { get; set; }

        private UIStateHelper _state;

        private int RewardX => ConfigVariable.GetQuestVideoX();
        protected override void OnAwake()
        {
            _state = GetComponent<UIStateHelper>();
            receiveButton.onClick.AddListener(() => OnClickReceive(0));
            UITool.SetLocalizedString(
                video.GetComponentInChildren<Text>(), 
                "UIString", 
                "Video/Double", 
                s => string.Format(s, RewardX.ToString()));
            video.onClick.AddListener(OnClickVideoX);
        }
        
        private void OnClickVideoX()
        {
            UITool.ShowAd("task_rewardx2", OnWatchVideoSuccess);
        }
        
        private void OnWatchVideoSuccess()
        {
            OnClickReceive(RewardX);
        }

        public void AsAchievement(AchievementData data)
        {
            AchievementData = data;
            reward.transform.SetParentActive(data.Config.HasReward);
            if (data.Config.HasReward)
            {
                // Only the first configured item is displayed as the achievement reward.
                UITool.SetPrice(reward, data.Config.Items[0]);
            }
            
            desc.text = data.Config.desc;
            _state.SetState("Achievement");
        }

        public void AsQuest(QuestData data)
        {
            QuestData = data;
            UITool.SetPrice(reward, QuestData.Config.Reward);
            desc.text = QuestData.Config.desc;
            reward.transform.SetParentActive(true);
            _state.SetState("Quest");
            EnableVideo();
        }

        private void EnableVideo()
        {
            // The video button tracks the AdAdapter stream and is shown while the pushed info is
            // non-null. The subscription ends with closeDisposable. AsAchievement makes no such
            // subscription.
            ClassSingleton<AdAdapter>.instance.Subscribe(info =>
            {
                video.gameObject.SetActive(info != null);
            }).AddTo(closeDisposable);
        }

        protected override void OnOpen()
        {
            video.gameObject.SetActive(false);
            
            // The RewardData path shows the item with an empty description and sets no state.
            if (RewardData != null)
            {
                UITool.SetPrice(reward, RewardData);
                desc.text = string.Empty;
            }
        }

        protected override void OnClose(bool destroy)
        {
            // The data is cleared so the next opening carries no target over from this one.
            QuestData = null;
            AchievementData = null;
            RewardData = null;
        }

        public override void Close()
        {
            CloseUI(false, OnClosed);
        }

        void OnClosed()
        {
            if (QuestData != null)
            {
                ClassSingleton<QuestSystem>.instance.NotifyCompleteQuests(true);
            }
            if (AchievementData != null)
            {
                ClassSingleton<AchievementSystem>.instance.NotifyCompleteAchievements(true);
            }
        }

        private void OnClickReceive(float x)
        {
            // EndQuest runs only for a Complete quest, and the coin effect plays only if EndQuest
            // returns true.
            if (QuestData != null && QuestData.status == QuestStatus.Complete && DataHelper.EndQuest(QuestData.id, x))
            {
                UIMain.PlayCoinBlowFx();
            }
            // The quest and achievement checks are independent, so if both are set, both are
            // processed before Close.
            if (AchievementData != null && AchievementData.Status == QuestStatus.Complete)
            {
                PlayerData.Data.EndAchievement(AchievementData);
                ClassSingleton<Telecaster>.instance.SendT(AchievementData);
            }
            Close();
        }
    }
}
