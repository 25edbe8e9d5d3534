/*
 * Front for the platform SDK. It passes map and sign-in hooks to the current ISdkAdapter, decides
 * when to prompt for account linking and rating, checks for newer app versions during loading,
 * grants a one-time reward on first authorization, and registers analytics milestone events.
 * Unless an adapter was assigned earlier, the adapter is a DummySdk created on first read.
 * OnMapStart wires the room-unlock prompts and the log events before starting the adapter.
 */
using System;
using Config;
using Core;
using GameCode.Data;
using GameCode.UI;
using SDK;
using UnityEngine;

namespace GameCode.SDK
{
    public class SdkLoader : ClassSingleton<SdkLoader>
    {
        private static ISdkAdapter _adapter;
        public static ISdkAdapter Adapter
        {
            get
            {
                // Reading Adapter stores the DummySdk, so Adapted is true from then on even if no
                // real adapter was assigned.
                if (_adapter == null)
                {
                    Adapter = new DummySdk();
                    return _adapter;
                }

                return _adapter; 
            }
            set => _adapter = value;
        } 
        
        public static bool Adapted
        {
            get => _adapter != null;
        }
        
        public void OnMapInit()
        {
            Adapter.OnMapInit();
        }

        public void OnMapStart()
        {
            // The listener is added unless both prompts already qualify, and it rechecks them on
            // each room unlock.
            if (!TriggerUserLink() || !TriggerUserRating())
            {
                Telecaster.instance.Register<RoomData>(Msg.RoomUnlock, UserUnlockRoom, "User");
            }

            RegisterLogEvents();
            Adapter.OnStart();
        }

        public bool TriggerUserRating()
        {
            // Any hotel id above 1001 qualifies; otherwise at least three unlocked size-2 rooms
            // are needed. A player who has already rated never qualifies.
            return !PlayerData.Data.Rated() && (HotelData.HotelId > 1001 || HotelData.GuestRoom.CountUnlockedRoomOfSize(2) >= 3);
        }

        private bool TriggerUserLink()
        {
            // Holds only in hotel 1001 with exactly two unlocked size-2 rooms, so the window
            // closes as soon as a third one unlocks.
            return !Adapter.IsUserLinked() && HotelData.HotelId == 1001 && HotelData.GuestRoom.CountUnlockedRoomOfSize(2) == 2;
        }

        private void OpenUISdkAuthProvider()
        {
        }

        private void UserUnlockRoom(RoomData rd)
        {
            bool linkTriggered = false;
            bool ratingTriggered = false;
            if (TriggerUserLink())
            {
                linkTriggered = true;
                UITool.UIMainOnlyAction(OpenUISdkAuthProvider);
            }

            if (TriggerUserRating())
            {
                ratingTriggered = true;
                UIMain.Instance.ShowRateButton(true);
            }

            // The listener is removed only when both prompts fire on the same unlock.
            if (linkTriggered && ratingTriggered)
            {
                Telecaster.instance.UnRegisterOnNextFrame(Msg.RoomUnlock, "User");
            }
        }

        private bool IsNewVersion(string code)
        {
            // Parses with System.Version and compares the parts numerically. Example: local
            // "1.2.0" against remote "1.10" returns true, because 2 < 10.
            if (!Version.TryParse(Application.version, out var localVersion))
            {
                throw new Exception($"ParseLocalVersionFailed:{Application.version}");
            }

            if (!Version.TryParse(code, out var remoteVersion))
            {
                throw new Exception($"ParseRemoteVersionFailed:{code}");
            }

            if (localVersion < remoteVersion)
            {
                return true;
            }

            return false;
        }

        private void OnNewVersion()
        {
            // Acts only during loading, because it pauses the loader and resumes it when the
            // dialog closes.
            if (!GameLoading.IsActive)
            {
                Dbg.ErrorT(this, "Game is not loading");
                return;
            }
            
            GameLoading.instance.Status = LoadingStatus.Pause;
            UIMessage.ShowAsDouble("UIString", "NewVersion", Adapter.OpenStoreUrl, null,
                message =>
                {
                    message.SubscribeStatus(UIStatus.Closed, () =>
                    {
                        GameLoading.instance.Status = LoadingStatus.Loading;
                    });
                });
        }
        
        public void CheckNewVersion(string versionCode)
        {
            if (IsNewVersion(versionCode))
            {
                OnNewVersion();
            }
        }

        public void OnSignInUser(string userId, bool newUser)
        {
            Adapter.OnSignInUser(userId, newUser);
            if (newUser)
            {
                PlayerData.Data.SetPlayerId(userId);
            }

            // Runs before saving so the auth state and any reward are saved too. New users get a
            // full save, and returning users save only dirty data.
            SetAuthAndReward(userId);

            if (newUser)
            {
                SaveSystem.instance.SaveGame();
            }
            else
            {
                SaveSystem.instance.SaveDirtyGameData();
            }
        }

        public void SetAuthAndReward(string userId)
        {
            // Read before SetAuth so that the reward below is granted only on the first
            // authorization.
            bool hasAuth = SingleSaveData<PlayerSdkData>.Data.HasAuth();
            SingleSaveData<PlayerSdkData>.Data.SetAuth(userId);

            if (!hasAuth)
            {
                ConfigVariable.Data auth = ConfigVariable.FindOfId(2);
                // The reward's item type and amount come from fields 1 and 2 of config variable 2.
                DataHelper.AddPlayerItems(new PlayerItem()
                {
                    type = (PlayerItemType)auth.AsInt(1),
                    num = auth.AsFloat(2)
                });
            }
        }

        public void RegisterLogEvents()
        {
            // Milestone events are tracked only in the first hotel, and each listener is
            // registered under the "LogEvent" key.
            if (HotelData.IsFirstHotel)
            {
                Telecaster.instance.Register<RoomData>(Msg.RoomUnlock, rd =>
                {
                    int roomCountByType = RoomManager.instance.CountUnlockedOfType(RoomType.GuestRoom);
                    // Each call logs only when the count equals its target, so unlocking the
                    // third, fourth and fifth guest rooms each logs one event.
                    LogEventNumber(roomCountByType, 3, "UnlockGuestRoom_1001", "Count");
                    LogEventNumber(roomCountByType, 4, "UnlockGuestRoom_1001", "Count");
                    LogEventNumber(roomCountByType, 5, "UnlockGuestRoom_1001", "Count");
                }, "LogEvent");

                Telecaster.instance.Register<ItemData>(Msg.RoomItemLevelUp, item =>
                {
                    switch (item.ItemType)
                    {
                        case ItemType.Fountain:
                            LogItemLevelUpEvent(item.level, 4, "LevelUpFountain_1001");
                            break;
                        case ItemType.Engine:
                            LogItemLevelUpEvent(item.level, 2, "LevelUpEngine_1001");
                            break;
                        case ItemType.Battery:
                            // Battery levels count only once an ad tower room exists.
                            if (HotelData.Data.FindRoomOfType(RoomType.AdTower) != null)
                            {
                                LogItemLevelUpEvent(item.level, 1, "LevelUpBattery_1001");
                            }

                            break;
                        case ItemType.Bed:
                            int size = item.RoomData.Config.size;
                            if (size == 1)
                            {
                                LogItemLevelUpEvent(item.level, 2, "LevelUpBed1_1001");
                                LogItemLevelUpEvent(item.level, 5, "LevelUpBed1_1001");
                            }
                            else if (size == 2)
                            {
                                LogItemLevelUpEvent(item.level, 2, "LevelUpBed2_1001");
                                LogItemLevelUpEvent(item.level, 5, "LevelUpBed2_1001");
                            }

                            break;
                    }

                    // Checked on every level-up, whatever the item type in the switch above.
                    if (item.RoomData.RoomType == RoomType.DiningRoom && item.RoomData.IsMaximum())
                    {
                        LogEvent("DiningRoomMaximum_1001");
                    }
                 
                    if (item.RoomData.RoomType == RoomType.SpringRoom && item.RoomData.IsMaximum())
                    {
                        LogEvent("SpringRoomMaximum_1001");
                    }
                }, "LogEvent");

                Telecaster.instance.Register<QuestData>(Msg.QuestCompleted, ed =>
                {
                    // Logs when no quests are left after a completion.
                    if (HotelData.Quest.QuestLeft() == 0)
                    {
                        LogEvent("QuestAllCompleted_1001");
                    }
                }, "LogEvent");
            }

            if (HotelData.Data.IsActivity)
            {
                // Logs reward events for goal indexes 1 to 3 when the activity reports a reward.
                Telecaster.instance.Register<ActivityData>("ActivityReward", data =>
                {
                    LogEventNumber(data.currGoalIndex, 1, "ActivityReward", "Index");
                    LogEventNumber(data.currGoalIndex, 2, "ActivityReward", "Index");
                    LogEventNumber(data.currGoalIndex, 3, "ActivityReward", "Index");
                }, "LogEvent");
            }
        }

        private void LogItemLevelUpEvent(int currLevel, int targetLevel, string eventName)
        {
            LogEventNumber(currLevel, targetLevel, eventName, "Level");
        }

        /// <summary>
        /// Builds names as event_key_target. Example: count 4 with target 4, event
        /// UnlockGuestRoom_1001 and key Count gives UnlockGuestRoom_1001_Count_4.
        /// </summary>
        private void LogEventNumber(int count, int target, string eventName, string key)
        {
            if (count == target)
            {
                Adapter.LogEvent(eventName + "_" + key + "_" + target);
            }
        }

        public void LogEvent(string eventName)
        {
            Adapter.LogEvent(eventName);
        }
    }
}
