/*
 * Starts and finishes tutorials. CheckStart tries each known tutorial: some start once a main
 * quest has ended, Spring waits for a Harvester message, and Parking puts click listeners on the
 * parking room and its items. Each start requires that no guide is running and that the tutorial
 * is not yet done, and runs through UITool.UIMainOnlyAction. StartGuide disables saving, game
 * activity, camera handling and the locker while the guide prefab and UINovice load. GuideComplete
 * turns these back on, saves the tutorial and announces completion.
 */
using System;
using System.Threading.Tasks;
using Config;
using Core;
using DG.Tweening;
using GameCode.Data;
using GameCode.SDK;
using GameCode.UI;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace GameCode
{
    public class GuideSystem : ClassGameSystem<GuideSystem>
    {
        /// <summary>
        /// Set while a guide runs; CanStartTutorial refuses every start during that time, so at
        /// most one guide runs at once.
        /// </summary>
        public static GuideController current;

        public Subject<string> OnTutorial { get; } = new Subject<string>();
        
        const int OperatorQuestId = 4;
        
        public static bool CurrentIs(string id) => current != null && current.guideId == id;
        
        static bool CanStartTutorial(string guideName) => current == null && IsTutorialNotCompleted(guideName);

        private static bool IsTutorialNotCompleted(string guideName)
        {
            return PlayerData.Data.CanTutorialStart(guideName);
        }

        public static void SaveGuide(string guideName)
        {
            // The tutorial is saved only in play mode.
            if (Application.isPlaying)
            {
                PlayerData.Data.SaveTutorial(guideName);
            }
        }

        protected override void OnAwake()
        {
        }

        public static void CheckStart()
        {
            TryStartTutorialAction("Guide_Novice", CheckNoviceTutorial);
            
            // The quest ids 4, 9 and 10 map to Operator, Toy and Pet; StartTutorialQuest repeats
            // this mapping, so the two places must change together.
            TryStartTutorialWhenMainQuestEnd(OperatorQuestId, "Guide_Operator");
            TryStartTutorialWhenMainQuestEnd(9, "Guide_Toy");
            TryStartTutorialWhenMainQuestEnd(10, "Guide_Pet");
            
            TryStartSpringTutorial();
            TryStartParkingTutorial();
        }

        private static void CheckNoviceTutorial()
        {
            if (HotelData.IsFirstHotel)
            {
                StartTutorial("Guide_Novice");
            }
        }

        private static void TryStartSpringTutorial()
        {
            var id = "Guide_Spring";
            if (IsTutorialNotCompleted(id) && HotelData.IsFirstHotel)
            {
                int clickId = 12024;

                // Every Harvester message attempts the start again, but once the tutorial is saved
                // as complete the check fails and nothing happens. The Novice guide file is loaded
                // at a given start step under the Spring id.
                ClassSingleton<Telecaster>.instance.Register<Harvester>(
                    (harvester) => TryStartTutorial(id, clickId, "Guide_Novice"));
            }
        }

        private static void TryStartParkingTutorial()
        {
            string id = "Guide_Parking";
            if (IsTutorialNotCompleted(id) && HotelData.IsFirstHotel)
            {
                var roomManager = RoomManager.Instance;
                var room = roomManager.FindOfType(RoomType.ParkingRoom);

                if (room != null)
                {   
                    // The room's normal click handling and its items' click handling are switched
                    // off and replaced by CallAction until the tutorial actually starts.
                    room.EnableClickEvent(false);
                    var clicker = room.AreaClick;
                    // Written as a local function so that it can remove itself, by name, from the
                    // room and item listeners inside its own start callback.
                    void CallAction(PointerEventData a)
                    {
                        // The onStart callback runs only when the tutorial really starts; it
                        // restores normal clicking and detaches every listener added below.
                        TryStartTutorial(id, 12026, "Guide_Novice", () =>
                        {
                            room.EnableClickEvent(true);
                            clicker.clickEvent.RemoveListener(CallAction);
                            foreach(var item in room.roomItems)
                            {
                                item.EnableClickEvent(true);
                                item.Clicker.clickEvent.RemoveListener(CallAction);
                            }
                        });    
                    }

                    clicker.clickEvent.AddListener(CallAction);

                    foreach (var item in room.roomItems)
                    {
                        item.EnableClickEvent(false);
                        item.Clicker.clickEvent.AddListener(CallAction);
                    }
                }
            }
        }

        static void TryStartTutorialWhenMainQuestEnd(int questId, string tutorialId)
        {
            TryStartTutorialAction(tutorialId, () => { CheckTutorialOfQuest(questId, tutorialId); });
        }
        
        static void CheckTutorialOfQuest(int questId, string tutorialId)
        {
            if (HotelQuest.IsEnd(questId))
            {
                StartTutorial(tutorialId);
            }
        }

        static void TryStartTutorialAction(string tutorialId, Action onAction)
        {
            if (CanStartTutorial(tutorialId))
            {
                UITool.UIMainOnlyAction(onAction);
            }
        }

        public static void TryStartTutorial(string tutorialId, Action onStart = null)
        {
            // A start id of -1 means the guide's own startId is used once it has loaded.
            TryStartTutorial(tutorialId, -1, null, onStart);
        }

        public static void TryStartTutorial(string tutorialId, int startId, string file = null
            , Action onStart = null)
        {
            if (CanStartTutorial(tutorialId))
            {
                UITool.UIMainOnlyAction(() => StartTutorialIfNeed(tutorialId, startId, file, onStart));
            }
        }

        static bool StartTutorialIfNeed(string tutorialId, int startId
            , string file = null, Action onStart = null)
        {
            // Checked again because the start was deferred by UIMainOnlyAction, and state may have
            // changed in between.
            if (CanStartTutorial(tutorialId))
            {
                StartTutorial(tutorialId, file, startId, onStart);
                return true;
            }

            return false;
        }

        public static void StartTutorial(string tutorialId, string file = null
            , int startId = -1, Action onStart = null)
        {
            onStart?.Invoke();
            // The guide prefab defaults to the tutorial's own name; Spring and Parking pass the
            // Novice file with a different tutorial id.
            file = file ?? tutorialId;
            Instance.StartGuide(file, tutorialId, startId);
        }

        public void StartTutorialQuest(int questId)
        {
            if (questId == OperatorQuestId)
            {
                CheckTutorialOfQuest(OperatorQuestId, "Guide_Operator");
            }
            else if (questId == 9)
            {
                CheckTutorialOfQuest(9, "Guide_Toy");
            }
            else if (questId == 10)
            {
                CheckTutorialOfQuest(10, "Guide_Pet");
            }
        }

        async void StartGuide(string file, string tutorialId = null, int startId = -1)
        {
            // Features are switched off before the asynchronous loads, so the player cannot act
            // while the guide is loading.
            GameFeature(false);
            try
            {
                var uiTask = Singleton<UIManager>.instance.OpenUIAsync<UINovice>();
                var guideTask = ClassSingleton<AssetManager>.instance.InstantiateAsync(AssetHelper.GuideFile(file)).Task;

                // The UI and the guide prefab load at the same time, and the guide starts only
                // after both have finished.
                await Task.WhenAll(uiTask, guideTask);

                current = guideTask.Result.GetComponent<GuideController>();
                startId = startId == -1 ? current.startId : startId;

                // The SDK receives the prefab's own guideId, which is read before the next lines
                // overwrite it with the tutorial id.
                SdkLoader.Adapter.OnGuideBegin(current.guideId);
                current.InitGuideController();
                current.guideId = tutorialId ?? file;
                current.BeginGuide(startId);
                // Game activity is turned back on for the guide, while saving, camera handling and
                // the locker stay off until EndGuide.
                Game.Instance.active = true;
                OnTutorial.OnNext(current.guideId);
            }
            catch (Exception e)
            {
                e.Error(this);
                // On failure the features are turned back on so the game is not left locked.
                GameFeature(true);
            }
        }

        void GameFeature(bool enable)
        {
            SaveSystem.Instance.SaveEnable = enable;
            Game.Instance.active = enable;
            GameFeatures.HandleCamera = enable;
            GameFeatures.Locker.SetEnable(enable);
        }

        /// <summary>
        /// Clears the running guide without saving it; only GuideComplete records completion.
        /// </summary>
        public void EndGuide()
        {
            GameFeature(true);
            current = null;
        }

        public void GuideComplete()
        {
            // Captured before EndGuide clears current, because the save, SDK call and messages all
            // need its guideId.
            var controller = current;
            EndGuide();
            SaveGuide(controller.guideId);
            SaveSystem.Instance.SaveDirtyGameData();
            SdkLoader.Adapter.OnGuideCompleted(controller.guideId);
            Telecaster.Instance.SendT(Msg.GuideCompleted, controller);
            OnTutorial.OnNext(controller.guideId);
        }
    }
}
