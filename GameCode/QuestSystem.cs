/*
 * Tracks hotel quests against game events and marks them complete. StartSystem registers an event
 * listener for each idle quest of a known type in the current hotel. Each listener is keyed to its
 * quest config, so CompleteQuest can drop all of a quest's listeners at once. It then follows the
 * guide step, checking the hotel's existing state whenever the step changes. Listeners pass
 * through QuestFilter, run a per-type check and end in CompleteQuest, which moves a quest from
 * Idle to Complete, saves it and broadcasts QuestCompleted. GetProgress reads the same hotel data
 * for display, and ClickCoinQuestController shows a demonstration guest for click-coin steps.
 */
using System;
using System.Linq;
using Core;
using GameCode.AI;
using Config;
using GameCode.Data;
using GameCode.SDK;
using GameCode.UI;
using UniRx;
using UnityEngine;

namespace GameCode {
    /// <summary>
    /// 任务系统
    /// </summary>
    public class QuestSystem:ClassGameSystem<QuestSystem> {
        /// <summary>
        /// 热点引导步骤
        /// </summary>
        private IDisposable _stepQuestDisposer;

        /// <summary>
        /// 活动任务：点击奖励金币
        /// </summary>
        private int _coinClicker;
        
        /// <summary>
        /// 活动任务-点击计次
        /// </summary>
        private readonly ClickCoinQuestController _clickCoinQuest = new ClickCoinQuestController();
        
        /// <summary>
        /// 启动与重启系统
        /// </summary>
        public void StartSystem() {
            HotelData.Quest.Init();
            // Only quests still idle get listeners, so quests already completed or ended in saved
            // data are not tracked again.
            foreach (var config in ConfigQuest.FindOfHotel(HotelData.HotelId)) {
                if (HotelQuest.IsIdle(config.id))
                    RegisterQuests(config);
            }

            // Subscribing last means OnStepQuest runs after the listeners for idle quests are in
            // place; the disposer is kept so OnDestroy can end the subscription.
            _stepQuestDisposer = HotelData.Quest.StepQuest.Subscribe(OnStepQuest);
        }

        /// <summary>
        /// 系统注销
        /// </summary>
        protected override void OnDestroy() {
            _stepQuestDisposer?.Dispose();
        }

        /// <summary>
        /// 响应引导步骤
        /// </summary>
        /// <param name="data"></param>
        private void OnStepQuest(ConfigQuest.Data data) {
            // A null step means no guide step is active, so there is nothing to check or show.
            if (data == null)
                return;
            
            // Events that fired before this quest became the step, such as a room unlocked
            // earlier, won't fire again, so the current hotel state is checked first. ClickCoin
            // has no stored state there, so resetting the counter afterwards loses nothing.
            CheckQuestCompletion(data);
            // A new click-coin step counts its clicks from zero; a completed one keeps its full count.
            if (data.type == QuestType.ClickCoin) _coinClicker = 0;
            // Called for every step, not only ClickCoin ones, so the controller can also react
            // when the click quest is no longer the step.
            _clickCoinQuest.OnStartQuest(data);
        }

        /// <summary>
        /// 为任务注册后续逻辑
        /// </summary>
        /// <param name="config"></param>
        private void RegisterQuests(ConfigQuest.Data config) {
            // Every listener is registered with config as its target object; UnRegisterAllByTarget
            // in CompleteQuest uses that to remove all listeners of a quest once it completes.
            switch (config.type) {
                case QuestType.Item:
                    ClassSingleton<Telecaster>.instance.Register<ItemData>(Msg.RoomItemLevelUp, item => {
                        // The filter runs when the event arrives, so a Main quest only
                        // advances while it is the current step.
                        if (QuestFilter(config))
                            OnRoomItemLevelUpQuest(item, config);
                    }, config);
                    break;
                case QuestType.Ad:
                    ClassSingleton<Telecaster>.instance.Register<AdsData>(Msg.StartAd, item => {
                        if (QuestFilter(config))
                            CompleteQuest(config);
                    }, config);
                    break;
                case QuestType.Room:
                    ClassSingleton<Telecaster>.instance.Register<RoomData>(Msg.RoomUnlock, rd => {
                        if (QuestFilter(config))
                            OnBuildRoomQuest(rd, config);
                    }, config);
                    break;
                case QuestType.Employee:
                    ClassSingleton<Telecaster>.instance.Register<EmployeeData>(Msg.HireEmployee, rd => {
                        if (QuestFilter(config))
                            OnHireEmployeeQuest(rd, config);
                    }, config);
                    break;
                case QuestType.ClickCoin:
                    // This registration takes only the Harvester type; each event received counts
                    // as one click in OnClickCoinQuest.
                    ClassSingleton<Telecaster>.instance.Register<Harvester>(harvester => {
                        if (QuestFilter(config))
                            OnClickCoinQuest(config);
                    }, config);
                    break;
                case QuestType.CompleteListQuest:
                    ClassSingleton<Telecaster>.instance.Register<QuestData>(Msg.QuestCompleted, quest => {
                        // Only completions of Free-category quests advance a list quest.
                        if (QuestFilter(config) && quest.Config.category == QuestCategory.Free)
                            OnCompleteListQuest(config);
                    }, config);
                    break;
                default:
                    // Unknown types are logged and get no listener.
                    Dbg.ErrorT(this,$"RegisterQuests TypeNotDefine: {config.type}");
                    break;
            }
        }

        /// <summary>
        /// 检查任务完成情况
        /// </summary>
        /// <param name="config"></param>
        private void CheckQuestCompletion(ConfigQuest.Data config) {
            // Scans only unlocked rooms and feeds each room, item or employee to the same handlers
            // the listeners use, so a quest already met completes at once.
            switch (config.type) {
                case QuestType.Item:
                    foreach (var rd in HotelData.Data.GetRooms(true)) { //查看已经解锁的设备是否有满足条件的
                        foreach (var item in rd.items)
                            OnRoomItemLevelUpQuest(item, config);
                    } 
                    break;
                case QuestType.Room:
                    foreach (var rd in HotelData.Data.GetRooms(true))
                        OnBuildRoomQuest(rd, config);
                    break;
                case QuestType.Employee:
                    foreach (var rd in HotelData.Data.GetRooms(true))
                        foreach (var ed in rd.employees)
                            OnHireEmployeeQuest(ed, config);
                    break;
                //清單任務
                case QuestType.CompleteListQuest:
                    // Counts finished Free quests directly, since their QuestCompleted events may
                    // have been sent earlier.
                    OnCompleteListQuest(config);
                    break;
                case QuestType.ClickCoin:
                case QuestType.Ad:
                    break;
                default:
                    Dbg.ErrorT(this,$"RegisterQuests TypeNotDefine: {config.type}");
                    break;
            }
        }

        /// <summary>
        /// 任务过滤：只监听当天的任务和当前引导
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private bool QuestFilter(ConfigQuest.Data config) {
            // && binds tighter than ||. Free quests always pass, Main quests pass only
            // while they are the current step, and every other category never passes.
            return config.category == QuestCategory.Free || config.category == QuestCategory.Main && HotelData.Quest.StepQuest.Value == config;
        }

        /// <summary>
        /// 检查物品是否满足任务要求
        /// </summary>
        /// <param name="itemData"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static bool IsItemSatisfyQuest(ItemData itemData, ConfigQuest.Data config) {
            // Level takes precedence: a target asking for both level and count is judged by level
            // alone, a count-only target is met by any unlocked item, and a target asking for
            // neither is never met. Id and type are not compared here.
            var target = config.GetTarget<ItemLevelUpQuestTarget>();
            if (target == null)
                return false;
            if (target.RequestLevel) {
                return itemData.level >= target.level;
            }
            if (target.RequestNum) {
                return itemData.Unlocked;
            }
            return false;
        }
        
        /// <summary>
        /// 设备等级提升，检测设备升级任务完成情况
        /// </summary>
        /// <param name="itemData"></param>
        /// <param name="config"></param>
        public static bool IsItemLevelUpQuestComplete(ItemData itemData, ConfigQuest.Data config, out QuestData data) {
            data = null;
            var target = config.GetTarget<ItemLevelUpQuestTarget>();
            if (target == null)
                return false;
            
            // A quest that is no longer idle is never re-evaluated; data receives the stored quest
            // record, and CompleteQuest copes if it is null.
            if (!HotelQuest.IsIdle(config.id, out data))
                return false;

            var requestId = target.RequestId;
            var requestLevel = target.RequestLevel;
            var requestType = target.RequestType;
            var requestNum = target.RequestNum;
            // A target must name an id or a type, not both; asking for both is logged and treated
            // as not met.
            if (requestId && requestType) {
                Dbg.Error($"CanNotRequireBothIdAndType: {target}");
                return false;
            }

            var targetItem = target.IsIdMatched(itemData.id);

            var targetTypeItem = requestType && itemData.ItemType == target.itemType;

            // Together these guards reject the item unless it matches what the target asks for: by
            // type when requestType is set, by id when requestId is set. With neither flag set,
            // the first guard returns false.
            if (!targetTypeItem && !requestId)
                return false;
            
            if (!targetItem && !requestType)
                return false;
                
            var ret = false;
            // Id检查
            if (targetItem) {
                // Count checks look across all unlocked rooms, not just the triggering item: with
                // num 3 and level 5, the quest is met once three matching items at level 5 or
                // higher exist. A level-only request is decided by the triggering item alone.
                if (requestNum && requestLevel) {
                    ret = HotelData.Data.GetRooms(true).Sum(r => r.items.Count(item => target.IsIdMatched(item.id) && item.level >= target.level)) >= target.num;
                } else if (requestNum) {
                    ret = HotelData.Data.GetRooms(true).Sum(r => r.items.Count(item => target.IsIdMatched(item.id))) >= target.num;
                } else if (requestLevel) {
                    ret = itemData.level >= target.level;
                }
            }
            
            // itemType检查
            if (targetTypeItem) {
                if (requestNum && requestLevel) {
                    ret = HotelData.Data.GetRooms(true).Sum(r => r.items.Count(item => item.ItemType == target.itemType && item.level >= target.level)) >= target.num;
                } else if (requestNum) {
                    // Type counting asks each room for its unlocked items of that type, whereas id
                    // counting counts every matching item in each room's list.
                    ret = HotelData.Data.GetRooms(true).Sum(r => r.UnlockedItemCount(target.itemType)) >= target.num;
                } else if (requestLevel) {
                    ret = itemData.level >= target.level;
                }
            }
            
            // If neither num nor level was requested, ret stays false.
            return ret;
        }
        
        /// <summary>
        /// 设备等级提升，检测设备升级任务完成情况
        /// </summary>
        /// <param name="itemData"></param>
        /// <param name="config"></param>
        private void OnRoomItemLevelUpQuest(ItemData itemData, ConfigQuest.Data config) {
            // The quest record from the out parameter goes straight to CompleteQuest, which
            // creates it when it is null.
            if (IsItemLevelUpQuestComplete(itemData, config, out var quest))
                CompleteQuest(quest, config);
        }

        /// <summary>
        /// 获取任务进度
        /// </summary>
        /// <param name="quest"></param>
        /// <returns></returns>
        public static (float, float) GetProgress(ConfigQuest.Data quest) {
            // Returns (done, total) for display. Any case that isn't computed falls to (0,1),
            // which is zero progress with a non-zero total.
            switch (quest.type) {
                // 点击钱币任务进度
                case QuestType.ClickCoin:
                    // Reads the counter from the live QuestSystem instance. It is reset to 0 when
                    // a ClickCoin step starts and capped at the target in OnClickCoinQuest.
                    return (ClassSingleton<QuestSystem>.Instance._coinClicker, quest.GetTarget<ClickCoinQuestTarget>().num);
                // 完成清单任务数目
                case QuestType.CompleteListQuest: {
                    // Progress counts only ended Free quests, capped at the target, while
                    // OnCompleteListQuest also counts Complete ones. For example, a target of 5
                    // with 3 ended and 1 complete shows 3/5, although the completion check counts
                    // 4.
                    var doneCount = HotelQuest.Count(QuestStatus.End, QuestCategory.Free);
                    var listCount = quest.GetTarget<CompleteListQuestTarget>().num;
                    return (Mathf.Min(listCount, doneCount), listCount);
                }
                // 购买房间
                case QuestType.Room: {
                    var doneCount = 0;
                    var target = quest.GetTarget<BuildRoomQuestTarget>();
                    // Each target id adds the number of unlocked rooms with that id; ids {A,B,C}
                    // with A and C unlocked give (2,3).
                    foreach (var id in target.id)
                        doneCount += HotelData.Data.GetRooms(true).Count(r => r.id == id);
                    return (doneCount, target.id.Length);
                }
                // 招募员工 
                case QuestType.Employee: {
                    var doneCount = 0;
                    var target = quest.GetTarget<EmployeeQuestTarget>();
                    foreach (var id in target.id)
                        doneCount += HotelData.Data.GetRooms(true).Count(r => r.FindEmployee(id) != null);
                    return (doneCount, target.id.Length);
                }
                case QuestType.Item: {
                    var targetItem = quest.GetTarget<ItemLevelUpQuestTarget>();
                    try {
                        // Mirrors the completion rules, but matches items through IsTargetItem so
                        // id and type targets share one loop.
                        if (targetItem.RequestNum && targetItem.RequestLevel) {
                            var num = 0;
                            foreach (var room in HotelData.Data.GetRooms(true))
                                foreach (var item in room.items) {
                                    if (IsTargetItem(targetItem, item) && item.level >= targetItem.level)
                                        num++;
                                }
                            return (num, targetItem.num);
                        } else if (targetItem.RequestNum) {
                            var num = 0;
                            foreach (var room in HotelData.Data.GetRooms(true))
                                foreach (var item in room.items) {
                                    if (IsTargetItem(targetItem, item))
                                        num++;
                                }
                            return (num, targetItem.num);
                        } else if (targetItem.RequestLevel) {
                            // Level progress counts the levels gained above the item's start
                            // level. With start level 1 and target level 10, maxRange is 9, and an
                            // item at level 4 shows (3,9). Only the first matching item found in
                            // unlocked rooms is used; the outer break stops the search there.
                            var (maxRange, baseLevel) = GetMaxRange(targetItem);
                            var num = 0;
                            foreach (var room in HotelData.Data.GetRooms(true)) {
                                var flag = false;
                                foreach (var item in room.items) {
                                    if (IsTargetItem(targetItem, item)) {
                                        num += Mathf.Clamp(item.level - baseLevel, 0, maxRange);
                                        flag = true;
                                        break;
                                    }
                                }
                                if (flag)
                                    break;
                            }
                            return (num, maxRange);
                        }
                    } catch(Exception e){
                        Utility.Error(e, targetItem.ToString());    
                    }
                    break;
                }
            }
            
            return (0, 1);
            
            // An id match takes precedence over a type match; a target with neither flag set
            // matches no item.
            bool IsTargetItem(ItemLevelUpQuestTarget target, ItemData item) {
                if (target.RequestId)
                    return target.IsIdMatched(item.id);
                if (target.RequestType)
                    return target.itemType == item.ItemType;
                return false;
            }
        }

        /// <summary>
        /// 计算等级任务的进度范围与起始等级
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private static (int,int) GetMaxRange(ItemLevelUpQuestTarget target) {
            // The start level comes from the item config found by id or by type. Without a config
            // the result is (1,1): a range of one level above level 1.
            ConfigItem.Data config = null;
            if (target.RequestId) {
                config = ConfigItem.FindOfId(target.id);
            } else if (target.RequestType) {
                config = ConfigItem.FindOfType(target.itemType);
            }
            if(config != null) {
                var baseLevel = config.StartLevel().level;
                return (target.level - baseLevel, baseLevel);
            }
            return (1,1);
        }
        
        /// <summary>
        /// 建造房间任务
        /// </summary>
        private void OnBuildRoomQuest(RoomData rd, ConfigQuest.Data config) {
            // Completes only when the unlocked room is one of the target rooms and every other
            // listed room is already unlocked. rd itself is skipped: it is the room just unlocked
            // or, from CheckQuestCompletion, one already unlocked.
            var target = config.GetTarget<BuildRoomQuestTarget>();
            if (target == null)
                return;
            if (target.ContainRoom(rd.id)) {
                foreach (var id in target.id) {
                    //只要检测到不满足条件的，就不会进下面的分支
                    if (id == rd.id)
                        continue;
                    if (!HotelData.Data.IsRoomUnlocked(id))
                        return;
                }

                CompleteQuest(config);
            }
        }
        
        /// <summary>
        /// 招募员工任务
        /// </summary>
        private void OnHireEmployeeQuest(EmployeeData ed, ConfigQuest.Data config) {
            // Same rule as for rooms: the hired employee must be listed, and every other listed
            // employee must already be found in the hotel.
            var target = config.GetTarget<EmployeeQuestTarget>();
            if (target == null)
                return;
            if (target.ContainEmployee(ed.id)) {
                foreach (var id in target.id) {
                    //只要检测到不满足条件的，就不会进下面的分支
                    if (id == ed.id)
                        continue;
                    if (HotelData.Data.FindEmployee(id) == null)
                        return;
                }

                CompleteQuest(config);
            }
        }

        /// <summary>
        /// 点击奖励金币任务活动
        /// </summary>
        /// <param name="data"></param>
        private void OnClickCoinQuest(ConfigQuest.Data data) {
            var target = data.GetTarget<ClickCoinQuestTarget>();
            // Capped at target.num: with num 5, the fifth click completes the quest and the
            // counter never exceeds 5. The reward prompt then goes through
            // NotifyCompleteQuests(false), not straight to the UI.
            _coinClicker = Mathf.Min(_coinClicker + Const.Int.One, target.num);
            if (_coinClicker >= target.num) {
                CompleteQuest(data);
                NotifyCompleteQuests(false);
            }
        }
        
        /// <summary>
        /// 清单任务
        /// </summary>
        /// <param name="thisQuest"></param>
        private void OnCompleteListQuest(ConfigQuest.Data thisQuest) {
            var target = thisQuest.GetTarget<CompleteListQuestTarget>();
            // Quests waiting to be claimed (Complete) count alongside claimed ones (End). When
            // reached from the QuestCompleted listener, the sender's status is already Complete,
            // so it is included.
            if (HotelQuest.Count(QuestStatus.Complete, QuestCategory.Free) + HotelQuest.Count(QuestStatus.End, QuestCategory.Free) >= target.num) {
                CompleteQuest(thisQuest);
            }
        }

        /// <summary>
        /// 完成某个任务
        /// </summary>
        /// <param name="quest"></param>
        private void CompleteQuest(QuestData quest, ConfigQuest.Data config) {
            // A quest with no stored record is created here. Only Idle quests proceed, so a
            // repeated event for a finished quest does nothing.
            quest = quest ?? HotelData.Quest.CreateQuestData(config);
            if (quest.status == QuestStatus.Idle) {
                quest.status = QuestStatus.Complete;
                if(quest.Config.category == QuestCategory.Free) {
                    HotelData.Quest.UpdateQuestsVisibility();
                }
                quest.Save(true);
                // Status is set before the broadcast, so listeners such as list quests see this
                // quest as done. Unregistering afterwards removes every listener tied to this
                // config, including the one that may have triggered this call.
                ClassSingleton<Telecaster>.instance.SendT(Msg.QuestCompleted, quest);
                ClassSingleton<Telecaster>.instance.UnRegisterAllByTarget(config);
                if(config.category == QuestCategory.Main) {
                    // Main-category completions are also logged as an SDK event named by quest id.
                    ClassSingleton<SdkLoader>.instance.LogEvent("Complete_Quest_" + config.id);
                }
            }
        }
        private void CompleteQuest(ConfigQuest.Data config) {
            CompleteQuest(HotelData.Quest.FindOfId(config.id), config);
        }

        /// <summary>
        /// 通知全新的领取任务任务
        /// </summary>
        public void NotifyCompleteQuests(bool rightNow = false) {
            // With rightNow the check runs at once; otherwise it is handed to
            // UITool.UIMainOnlyAction.
            if (rightNow) {
                OnNotifyCompleteQuests();
                return;
            }
            UITool.UIMainOnlyAction(OnNotifyCompleteQuests);
        } 
        private void OnNotifyCompleteQuests() {
            // Opens the reward UI for the first visible Complete quest in list order and stops, so
            // one call shows at most one reward. Hidden quests are skipped.
            foreach (var questData in HotelData.Quest.list) {
                if (!questData.visible)
                    continue;
                if (questData.status == QuestStatus.Complete) {
                    UI.UIQuestReward.OpenUI(reward => {
                        reward.AsQuest(questData);
                    });
                    return;
                }
            }
            
            //已完成步驟引導的任務
            var stepQuest = HotelData.Quest.StepQuest.Value;
            // Reached only when no reward was shown: if the guide step's quest is completed, the
            // main quest UI opens instead.
            if(stepQuest != null) {
                if (HotelQuest.IsCompleted(stepQuest.id)) {
                    UI.UIMainQuest.OpenUI();
                }
            }
            
        }
    }
    
    /// <summary>
    /// 点击金币任务
    /// </summary>
    public class ClickCoinQuestController {
        
        /// <summary>
        /// 用来做弹簧跳起来的客人
        /// </summary>
        private GuestController _springQuestGuest;

        /// <summary>
        /// 点击钱币任务的配置
        /// </summary>
        private ConfigQuest.Data _clickCoinQuest;

        /// <summary>
        /// 开始点击任务：会生成一个在弹簧频繁跳的示意客人
        /// </summary>
        /// <param name="data"></param>
        public void OnStartQuest(ConfigQuest.Data data) {
            // A destroyed guest also fails Unity's null check, so a new one is spawned. The spawn
            // is asynchronous, and the guest field is set in the continuation.
            if (data.type == QuestType.ClickCoin) {
                _clickCoinQuest = data;
                if (!_springQuestGuest) {
                    Singleton<HotelManager>.instance.SpawnWalkers(1, false, Room<RoomSpring>.Instance.EnterPlace.position).ContinueWithOnMT(task => {
                        _springQuestGuest = task.Result.Leader.GetComponent<GuestController>();
                        _springQuestGuest.LoopSpring();
                    });
                }
            } else if (_clickCoinQuest != null && !HotelQuest.IsIdle(_clickCoinQuest.id) && _springQuestGuest) {
                //点击任务完成了：让引导客人回家
                _springQuestGuest.behaviour.FindTask<AI.Tasks.ActionProgress>()?.ForceComplete();
            }
        }
    }
}
