/*
 * Shows one achievement row. UpdateItem stores the config, fills the description and reward
 * marker, and sets an End or Continue state from the saved status. After that, AchievementData
 * broadcasts through Telecaster update the state whenever their id matches this row. Clicking
 * receive opens the reward window, and only for an achievement whose status is Complete.
 */
using Config;
using GameCode.Data;
using SDK;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIAchievementItem : MonoBehaviour
    {
        public Text description;
        public Button receive;
        public GameObject reward;
        private UIStateHelper _state;
        private ConfigAchievement.Data Config { get; set; }

        /// <summary>
        /// Ended rows sort first: id 7 in the End state gives 7 - 100000 = -99993, which is below
        /// any id under 100000 that is not ended.
        /// </summary>
        public int OrderValue => Config.id - (IsEnd ? 100000 : 0);

        private bool IsEnd => _state.IsState("End");
        void Awake()
        {
            _state = GetComponent<UIStateHelper>();
            receive.onClick.AddListener(OnClickReceiveReward);
            
            // This is registered with this component as the target, so OnDestroy can remove the
            // handler by target alone.
            Core.ClassSingleton<Telecaster>.instance.Register<AchievementData>(data =>
            {
                if (data.id == Config.id)
                {
                    UpdateState(data.Status);
                }
            }, this);
        }
        
        private void OnDestroy()
        {
            // The ?. skips unregistering when no Telecaster instance is returned.
            Core.ClassSingleton<Telecaster>.instance?.UnRegisterByTarget<AchievementData>(this);
        }

        private void OnClickReceiveReward()
        {
            var data = PlayerData.Data.FindAchievement(Config.id);
            if (data != null && data.Status == QuestStatus.Complete)
            {
                UIController<UIQuestReward>.OpenUI(reward => reward.AsAchievement(data));
            }
        }

        public void UpdateItem(ConfigAchievement.Data config)
        {
            Config = config;
            description.text = config.desc;
            reward.SetActive(config.HasReward);
            UpdateState(PlayerData.Data.GetAchievementStatus(config.id));
        }

        private void UpdateState(QuestStatus status)
        {
            // Every status other than End, Complete included, maps to the Continue state.
            _state.SetState(status == QuestStatus.End ? "End" : "Continue");
        }
    }
}
