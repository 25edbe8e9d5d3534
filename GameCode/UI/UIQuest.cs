/*
 * Quest window with two pages, Quest and Achievement, driven by a UITogglePage that is set up with
 * the Page enum. OnQuestEnter and OnAchievementEnter each set the window state and title, then
 * rebuild their list. A rebuild clears a reused list, fills and sorts it, and sets the scroll
 * view's item count. The views then call OnFillQuestItem or OnFillAchievementItem, which read
 * those lists by index. On first open the red-dot count for the main quest button is set to zero.
 */
using System;
using System.Collections.Generic;
using Config;
using Core;
using GameCode.Data;
using SDK;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIQuest : UIController<UIQuest>
    {
        private enum Page
        {
            Quest,
            Achievement,
        }
        [SerializeField]
        private ScrollView questView;
        [SerializeField]
        private ScrollView achievementView;
        [SerializeField]
        private Text questAnnounce;
        [SerializeField]
        private LocalizedString questContinue;
        [SerializeField]
        private LocalizedString questComplete;
        [SerializeField]
        private Text title;
        [SerializeField]
        private UITogglePage page;

        private UIStateHelper _state;
        /// <summary>
        /// The list is reused across rebuilds. The render callbacks index into it, so it must be
        /// filled before numItems is set.
        /// </summary>
        private List<QuestData> _questList;
        private List<ConfigAchievement.Data> _achievements;
        protected override void OnAwake()
        {
            page.Init<Page>(this);
            
            _state = GetComponent<UIStateHelper>();
            _questList = new List<QuestData>();
            _achievements = new List<ConfigAchievement.Data>();
            questView.onItemRender.AddListener(OnFillQuestItem);
            achievementView.onItemRender.AddListener(OnFillAchievementItem);
        }

        protected override void OnOpen()
        {
            page.Refresh();

            if (FirstOpen)
            {
                ClassSingleton<RedDotSystem>.instance.SetNumber("Quest", "UIMain/QuestButton", 0);
            }
        }

        protected override void OnClose(bool destroy)
        {
        }

        private void OnQuestEnter()
        {
            _state.SetState("Quest");
            UITool.SetLocalizedString(title, "UIQuest", "Title");
            UpdateQuests();
        }

        private void UpdateQuests()
        {
            _questList.Clear();
            
            // The count starts at the size of the whole list, hidden quests included, and drops by
            // one for each visible ended quest. For example, 5 quests with 1 hidden and 4 visible
            // ended gives 5 - 4 = 1, so the continue text is shown.
            int uncomplete = HotelData.Quest.list.Count;
            foreach (var quest in HotelData.Quest.list)
            {
                if (quest.visible)
                {
                    if (quest.status == QuestStatus.End)
                    {
                        uncomplete--;
                    }
                    _questList.Add(quest);
                }
            }
            
            // The sort is ascending by OrderValue, using subtraction as the comparer.
            _questList.Sort((d1, d2) => d1.OrderValue - d2.OrderValue);
            
            // The completed announcement appears only when the count reaches zero or below.
            UITool.SetLocalizedString(questAnnounce, uncomplete <= 0 ? questComplete : questContinue);
            questView.numItems = (uint)_questList.Count;
        }

        private void OnFillQuestItem(int index, Transform item)
        {
            var uiQuestItem = item.GetComponent<UIQuestItem>();
            // InitItem binds the data and its progress, and UpdateItem then refreshes the status
            // widgets, so both calls are needed on every render.
            uiQuestItem.InitItem(_questList[index]);
            uiQuestItem.UpdateItem();
        }

        private void OnFillAchievementItem(int index, Transform item)
        {
            item.GetComponent<UIAchievementItem>().UpdateItem(_achievements[index]);
        }

        private void OnAchievementEnter()
        {
            _state.SetState("Achievement");
            UITool.SetLocalizedString(title, "UIQuest", "Achievement/Title");
            UpdateAchievements();
        }

        private int AchievementOrder(ConfigAchievement.Data config)
        {
            // This is the same offset as UIAchievementItem.OrderValue, but it is worked out from
            // the saved player status rather than the row's UI state.
            return config.id - (PlayerData.Data.GetAchievementStatus(config.id) == QuestStatus.End ? 100000 : 0);
        }
        private void UpdateAchievements()
        {
            _achievements.Clear();
            
            foreach (var config in ConfigSource<ConfigAchievement, ConfigAchievement.Data>.FindAll())
            {
                // Hidden achievements never reach the list, so they take no row.
                if (config.Hide) continue;
                _achievements.Add(config);
            }
            
            // AchievementOrder looks up the player status on every comparison.
            _achievements.Sort((a1, a2) => AchievementOrder(a1) - AchievementOrder(a2));

            achievementView.numItems = (uint)_achievements.Count;
        }
    }
}
