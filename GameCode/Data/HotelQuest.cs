/*
 * Tracks the hotel's quests: which free quests are shown, the current main quest, and queries on
 * quest status. Init must run first, because it builds the priority-ordered free and main lists
 * for the current hotel, and the visibility and main-quest updates walk those lists. Status
 * lookups go through HotelData.Quest's record list, where a quest with no record counts as Idle.
 * Records are created when a free quest first becomes visible.
 */
using System.Collections.Generic;
using System.Linq;
using Config;
using Core;
using UniRx;

namespace GameCode.Data
{
    public class HotelQuest
    {
        public ReactiveProperty<ConfigQuest.Data> StepQuest { get; } = new ReactiveProperty<ConfigQuest.Data>();
        public readonly List<QuestData> list = new List<QuestData>(64);

        /// <summary>
        /// At most this many visible free quests may be Idle at once.
        /// </summary>
        private readonly int maxParallelQuest = 3;

        private List<ConfigQuest.Data> _orderedQuest;
        private List<ConfigQuest.Data> _mainQuests;

        private void OrderQuest()
        {
            // Sorting once here keeps both filtered lists in priority order.
            var excel = ConfigSource<ConfigQuest, ConfigQuest.Data>.FindAll().OrderBy(q => q.priority).ToArray();
            _orderedQuest = excel.Where(q => q.hotelId == HotelData.HotelId && q.category == QuestCategory.Free)
                .ToList();
            _mainQuests = excel.Where(q => q.hotelId == HotelData.HotelId && q.category == QuestCategory.Main)
                .ToList();
        }

        public void Init()
        {
            OrderQuest();
            UpdateQuestsVisibility();
            UpdateMainQuest();
        }

        public void Save(bool forceDirty = true)
        {
            ClassSingleton<SaveSystem>.instance.SaveManyData(list, forceDirty);
        }

        public void UpdateMainQuest()
        {
            // The shown main quest is the first one, by priority, that has not reached End. It
            // becomes null once all of them have ended.
            foreach (var qd in _mainQuests)
            {
                if (IsEnd(qd.id) == false)
                {
                    StepQuest.Value = qd;
                    return;
                }
            }

            StepQuest.Value = null;
        }

        public static QuestStatus GetStatus(int questId)
        {
            return GetStatus(questId, out _);
        }

        private static QuestStatus GetStatus(int questId, out QuestData data)
        {
            data = HotelData.Quest.FindOfId(questId);
            // A quest with no record is Idle.
            return data?.status ?? QuestStatus.Idle;
        }

        public static int Count(QuestStatus status, QuestCategory? category = null)
        {
            var count = 0;
            // Idle quests may have no record, so they are counted over every configured quest,
            // with no hotel filter, rather than over the record list. Every other status needs a
            // record.
            if (status == QuestStatus.Idle)
            {
                foreach (var q in ConfigSource<ConfigQuest, ConfigQuest.Data>.FindAll())
                {
                    if (category != null && q.category != category)
                        continue;
                    if (GetStatus(q.id) == QuestStatus.Idle)
                        ++count;
                }

                return count;
            }

            foreach (var data in HotelData.Quest.list)
            {
                if (data.status != status)
                    continue;
                if (category != null && category != data.Config.category)
                    continue;

                ++count;
            }

            return count;
        }

        public static bool IsCompleted(int id, out QuestData data)
        {
            return GetStatus(id, out data) == QuestStatus.Complete;
        }

        public static bool IsCompleted(int id)
        {
            return IsCompleted(id, out _);
        }

        public void UpdateQuestsVisibility()
        {
            // visibleCount counts only visible Idle quests, so visible quests in other states take
            // no place. Example with a limit of 3: given A visible Idle, B visible Complete, C
            // visible Idle, then D and E without records, D is made visible, which brings the
            // count to 3, and the walk stops at E.
            var visibleCount = 0;
            for (var i = 0; i < _orderedQuest.Count; ++i)
            {
                var question = _orderedQuest[i];
                // Hidden quests are never made visible here.
                if (question.Hide)
                    continue;
                var data = FindOfId(question.id);
                if (data != null && data.visible)
                {
                    if (data.status == QuestStatus.Idle)
                        ++visibleCount;
                    continue;
                }

                if (visibleCount < maxParallelQuest)
                {
                    // A record may already exist but be invisible, so a new record is created only
                    // when none exists.
                    data ??= CreateQuestData(question);
                    data.visible = true;
                    ++visibleCount;
                }
                else break;
            }
        }

        public QuestData FindOfId(int id)
        {
            foreach (QuestData data in list)
                if (data.Id == id)
                    return data;

            return null;
        }

        public static bool IsEnd(int id)
        {
            return GetStatus(id, out _) == QuestStatus.End;
        }

        public static bool IsIdle(int id)
        {
            return IsIdle(id, out _);
        }

        public static bool IsIdle(int id, out QuestData data)
        {
            return GetStatus(id, out data) == QuestStatus.Idle;
        }

        /// <summary>
        /// New records start Idle and invisible, and the caller sets visibility.
        /// </summary>
        public QuestData CreateQuestData(ConfigQuest.Data cqd)
        {
            var data = new QuestData
            {
                id = cqd.id,
                Config = cqd,
                status = QuestStatus.Idle,
            };
            list.Add(data);
            return data;
        }

        public int QuestLeft()
        {
            var count = 0;
            foreach (var qd in ConfigSource<ConfigQuest, ConfigQuest.Data>.FindAll())
            {
                // Checks every configured quest, not only this hotel's, and passes the record,
                // which may be null, to DataHelper.IsIdle.
                if (DataHelper.IsIdle(FindOfId(qd.id)))
                    ++count;
            }

            return count;
        }
    }
}
