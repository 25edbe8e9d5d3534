using System.Collections.Generic;
using System.IO;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Config;
using Core;
using GameCode;
using GameCode.AI.Tasks.Guide;
using GameCode.Data;
using GameCode.UI;
using Newtonsoft.Json.Linq;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 27–32: the activity hotel, the mini-game, guides, settings, rating, notifications.</summary>
    public class WorldTests
    {
        /// <summary>
        /// The placeholder prefab that UIManager opens for a screen at its location, given what the real prefab has at
        /// its root: its location in uiName (the key UIManager closes it by), a Canvas and a UIStateHelper.
        /// </summary>
        private static GameObject Screen<T>(string location = null, params System.Type[] root) where T : UIController
        {
            var prefab = Prefabs.Screen(typeof(T), location, root.Append(typeof(Canvas)).Append(typeof(UIStateHelper)).ToArray());
            if (location != null) Prefabs.Serve(AssetHelper.UIController(location), prefab);
            return prefab;
        }

        /// <summary>
        /// Opens the main screen as the hotel scene does, with the screens it brings up (the check-in, the loading
        /// cover, messages) ready.
        /// </summary>
        internal static UIMain OpenMain(TestGame game)
        {
            Prefabs.Main(typeof(Animator), typeof(Canvas), typeof(UIStateHelper));
            Screen<UIMessage>();
            Screen<UILoading>();
            Screen<UICheckIn>();
            UIController<UIMain>.OpenUI();
            game.Frames(2);
            return UIController<UIMain>.Instance;
        }

        /// <summary>Presses a button that an open screen shows, by its object's name (a serialized field's placeholder child).</summary>
        private static void Press(UIController screen, string button)
        {
            var pressed = screen.transform.Find(button).GetComponent<Button>();
            Assert.True(pressed.gameObject.activeInHierarchy);
            pressed.onClick.Invoke();
        }

        [Fact]
        public void Job27_the_activity_button_enters_the_activity_hotel_where_earning_past_a_goal_pays_its_prize_once()
        {
            string folder;
            using (var game = TestGame.Start(run: true))
            {
                folder = game.SaveFolder;
                OpenMain(game).GetComponentInChildren<UIActivityButton>().button.onClick.Invoke();
                game.Frames(2);
                UIController<UIMessage>.Instance.okButton.onClick.Invoke();
                Assert.True(Player.RunUntil(() => GameCode.Game.LastHotelId == 2001, 600));
            }

            // The load goes on into the hotel scene, which is not written: the next start resumes the hotel entered, and
            // a start in a later week (the save's week moved back) starts it anew, where the first goal pays again.
            var log = new List<string>();
            void OnLog(string message, string stack, LogType type) => log.Add(message);
            Application.logMessageReceived += OnLog;
            try
            {
                for (var start = 0; start < 2; start++)
                {
                    if (start == 1)
                    {
                        var file = Path.Combine(folder, "Save", "Local", "Hotel_2001", "HotelData.json");
                        var save = JObject.Parse(File.ReadAllText(file));
                        save["activityData"]["week"] = (int)save["activityData"]["week"] - 1;
                        File.WriteAllText(file, save.ToString());
                    }
                    using var resumed = TestGame.Start(folder, run: true, built: TimeTests.BuildParking);
                    Assert.Equal(2001, HotelData.HotelId);
                    Assert.Equal(start == 1, HotelData.Data.IsNewActivityWeek);
                    var gems = PlayerData.Data.Gems.gems;
                    HotelData.Data.AddMoney(25000);
                    Assert.Equal(gems + 30, PlayerData.Data.Gems.gems);
                    Assert.Equal(1, Assert.Single(HotelData.Data.activityData.goals).index);
                    Assert.Contains(log, m => m.Contains("ActivityReward_Index_1"));
                }
            }
            finally
            {
                Application.logMessageReceived -= OnLog;
            }
        }

        [Fact]
        public void Activity_one_earn_past_every_goal_pays_each_prize_once_and_later_earnings_pay_none()
        {
            using var game = TestGame.Start(hotelId: 2001, run: true);
            var gems = PlayerData.Data.Gems.gems;
            HotelData.Data.AddMoney(600000);
            Assert.Equal(gems + 30 + 80, PlayerData.Data.Gems.gems);
            Assert.NotNull(PlayerData.Data.FindOperator(5));
            Assert.Equal(new[] { 1, 2, 3 }, HotelData.Data.activityData.goals.Select(g => g.index));

            HotelData.Data.AddMoney(600000);
            Assert.Equal(gems + 30 + 80, PlayerData.Data.Gems.gems);
            Assert.Equal(3, HotelData.Data.activityData.goals.Count);
        }

        [Fact]
        public void Job28_the_mini_game_button_starts_the_mini_game_whose_reaped_balls_pay_the_hotel()
        {
            // The button shows past the first hotel.
            using var game = TestGame.Start(hotelId: 1002, run: true);
            // The scene's parking room sets up its slots, which the hotel's income (the mini-game's earn) counts.
            TimeTests.BuildParking();
            var miniGame = Player.CreatePrefab("MiniGame");
            MiniGameTests.Build(miniGame, earn: 2, configId: 1002);
            Prefabs.Serve("MiniGame", miniGame);
            try
            {
                Press(OpenMain(game), "btnMiniGame");

                var ball = MiniGameTests.WaitForHangingBall();
                var coins = HotelData.Data.GetCoin;
                Assert.True(ball.Reap());
                // The daily budget (the prefab's maxEarn, 100) less what is left of it is what was paid.
                var paid = 100 - PlayerPrefs.GetFloat("_MiniGameEarn_1002");
                Assert.True(paid > 0);
                Assert.Equal(coins + paid, HotelData.Data.GetCoin, 3);
                Object.FindObjectOfType<MiniGame.MiniGameCore>().CloseGame();
            }
            finally
            {
                Prefabs.Serve("MiniGame", null);
            }
        }

        /// <summary>A guide's prefab served at its file: its controller with its first step and steps, and its script hooks.</summary>
        private static void Guide<T>(string file, int startId, params GuideStep[] steps) where T : GuideBehaviour
        {
            var guide = Player.CreatePrefab(file, typeof(GuideController), typeof(T));
            guide.GetComponent<GuideController>().startId = startId;
            guide.GetComponent<GuideController>().steps = steps;
            Prefabs.Serve(AssetHelper.GuideFile(file), guide);
        }

        [Fact]
        public void Job29_a_guide_runs_its_steps_on_the_main_screen_is_saved_as_done_and_after_a_hotel_switch_the_next_runs_too()
        {
            using var game = TestGame.Start(run: true);
            // The guides' prefabs. Tree-less steps end at once; the operator guide's first interaction waits for the player
            // to open the staff list, then finds her slot.
            Guide<GuideNovice>("Guide_Novice", 11001, new GuideStep { stepId = 12022 });
            var openStaff = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
            openStaff.RootTask = new Sequence
            {
                children =
                {
                    new WaitForUI { name = nameof(UIOperator), delay = 0 },
                    new InvokeGuideBehaviourFunction { methodName = "FindTutorialOperatorUISlot", parameters = new TypeValue[0] }
                }
            };
            Guide<GuideOperator>("Guide_Operator", 21001, new GuideStep { stepId = 21002, behaviorTree = openStaff }, new GuideStep { stepId = 21007 });
            var novice = Screen<UINovice>().GetComponent<UINovice>();
            Prefabs.Child(Prefabs.Child(novice.dialoguePanel.transform, "Rect").transform, "Panel");
            Prefabs.Child(novice.blocker, "Button", typeof(Button));
            Prefabs.Part<Image>(novice.guideMaskPool.prefab.gameObject);
            // The staff list, whose detail page holds the stats grid that the operator guide shows.
            Prefabs.Child(CollectionTests.OperatorScreen().detailPage, "Stats", typeof(RectTransform), typeof(GridLayoutGroup));
            // The hotel scene's camera, which the guide frees at its end.
            Prefabs.Camera();
            void Dialogue()
            {
                game.Frames(60);
                UIController<UINovice>.Instance.OnClickDialogue();
            }
            try
            {
                OpenMain(game);
                Assert.True(Player.RunUntil(() => GuideSystem.CurrentIs("Guide_Novice"), 60));
                for (var i = 0; i < 3; i++) Dialogue();
                Assert.True(Player.RunUntil(() => GuideSystem.current == null, 60));
                Assert.False(PlayerData.Data.CanTutorialStart("Guide_Novice"));

                // Main quest 4 done, a switch to hotel 1002 and back: the main screen opens whole (its quest badge set),
                // and once the earnings while away are taken, hotel 1001's start brings the operator guide.
                HotelData.Quest.CreateQuestData(ConfigQuest.FindOfId(4)).EndThis();
                game.Switch(1002);
                game.Switch(1001, () => { TimeTests.BuildParking(); Screen<UIOffline>(); });
                var main = OpenMain(game);
                Assert.Equal(1, RedDotSystem.instance.GetOrCreateTree("Quest").nodes["UIMain/QuestButton"].number);
                PlayerData.Data.AddGems(ConfigVariable.FindOfId(ConfigVariable.OfflineGemsProfit).AsInt(1));
                UIController<UIOffline>.Instance.gemsButton.onClick.Invoke();
                Assert.True(Player.RunUntil(() => GuideSystem.CurrentIs("Guide_Operator"), 60));
                // Past its first dialogue, the player opens the staff list from the main screen and taps her (the
                // operator the guide gave).
                Dialogue();
                Press(main, "btnOperator");
                game.Frames(1);
                CollectionTests.Select(UIController<UIOperator>.Instance, PlayerData.Data.FindOperator(1));
                // Her stats are shown in a highlight, which the next dialogue takes away.
                Dialogue();
                Assert.Empty(UIController<UINovice>.Instance.guideMaskPool.pool.UsingItems);
                Dialogue();
                Assert.True(Player.RunUntil(() => GuideSystem.current == null, 60));
                Assert.False(PlayerData.Data.CanTutorialStart("Guide_Operator"));
            }
            finally
            {
                GuideSystem.current = null;
            }
        }

        [Fact]
        public void Job30_switching_music_and_effects_off_in_the_settings_mutes_the_sound_manager()
        {
            using var game = TestGame.Start(run: true);
            // The SDK adapter opens the settings screen from its own prefab variant.
            Screen<UISetting>("UISetting_Zaldetro");
            try
            {
                UIController<UISetting>.OpenUI();
                game.Frames(2);
                var screen = UIController<UISetting>.Instance;
                // The prefab's toggles call the screen's handlers.
                screen.fxToggle.onValueChanged.AddListener(screen.OnCheckFx);
                screen.bgmToggle.onValueChanged.AddListener(screen.OnCheckBGM);
                var sources = Singleton<SoundManager>.instance.GetComponents<AudioSource>();
                Assert.Equal(2, sources.Length);
                Assert.All(sources, source => Assert.False(source.mute));

                screen.fxToggle.isOn = false;
                screen.bgmToggle.isOn = false;
                Assert.All(sources, source => Assert.True(source.mute));
                Assert.Equal(0, PlayerPrefs.GetInt(GameSetting.SFX, 1));
                Assert.Equal(0, PlayerPrefs.GetInt(GameSetting.BGM, 1));

                screen.bgmToggle.isOn = true;
                Assert.False(sources.Single(source => source.loop).mute);
                Assert.True(sources.Single(source => !source.loop).mute);
            }
            finally
            {
                Prefabs.Serve(AssetHelper.UIController("UISetting_Zaldetro"), null);
            }
        }

        [Fact]
        public void Job31_the_rate_button_shown_past_the_first_hotel_rates_the_game_and_hides()
        {
            using var game = TestGame.Start(hotelId: 1002, run: true);
            Screen<UIRating>();
            var main = OpenMain(game);
            Assert.True(main.transform.Find("btnRate").gameObject.activeSelf);

            Press(main, "btnRate");
            game.Frames(2);
            UIController<UIRating>.Instance.rateButton.onClick.Invoke();
            Assert.True(PlayerData.Data.Rated());
            Assert.False(main.transform.Find("btnRate").gameObject.activeSelf);
        }

        [Fact]
        public void Job32_going_to_the_background_schedules_a_week_of_activity_reminders_that_coming_back_cancels()
        {
            using var game = TestGame.Start(run: true);
            var days = Enumerable.Range(1000, 7).ToArray();
            // Unity sends OnApplicationPause(false) when the app starts and whenever it comes back.
            Player.SendApplicationPause(false);
            game.Frames(2);
            Player.SendApplicationPause(true);
            Assert.All(days, id => Assert.Equal(NotificationStatus.Scheduled, AndroidNotificationCenter.CheckScheduledNotificationStatus(id)));

            Player.SendApplicationPause(false);
            Assert.All(days, id => Assert.Equal(NotificationStatus.Unknown, AndroidNotificationCenter.CheckScheduledNotificationStatus(id)));
        }
    }
}
