/*
 * Exercises quests, achievements, check-in, the lucky draw and red-dot badges inside a running
 * TestGame. Each test first completes the placeholder screen prefabs with the components their
 * code reads: a Canvas, an image and label on each button, state helpers, tab toggles and list row
 * templates. This must happen after TestGame.Start, because the reset it performs drops earlier
 * placeholders. Screens are then opened through UIController or UIManager, buttons are clicked by
 * invoking their onClick, and frames are advanced. Assertions cover coins, gems, quest and
 * achievement status, check-in day and badge counts. Check-in and lucky-draw records are disposed
 * when a test needs them to reload from the current save.
 */
using System;
using System.Linq;
using System.Reflection;
using Config;
using Core;
using GameCode;
using GameCode.Data;
using GameCode.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs 11 (quests), 12 (achievements), 13 (check-in), 18 (lucky draw), 33 (red dots). Screens are the stand-in's
    /// placeholder prefabs, given what the real prefabs hold where the code reads it.
    /// </summary>
    public class QuestTests
    {
        /// <summary>The placeholder prefab at the address, with the components its real prefab holds.</summary>
        private static GameObject Prefab(string address, params Type[] components) => Prefabs.Parts(Prefabs.Placeholder(address), components);

        /// <summary>
        /// Same as the Type overload, for a screen type known at compile time.
        /// </summary>
        private static GameObject ScreenPrefab<T>(params Type[] components) where T : UIController => ScreenPrefab(typeof(T), components);

        /// <summary>A screen's prefab: its name, a canvas, and each button with its image and label.</summary>
        private static GameObject ScreenPrefab(Type screen, params Type[] components)
        {
            // Every screen gets a Canvas, because UIManager orders the open screens by it.
            var prefab = Prefabs.Screen(screen, null, components.Append(typeof(Canvas)).ToArray());
            // Buttons include inactive children, so buttons on hidden panels also get an Image and
            // a Text.
            foreach (var button in prefab.GetComponentsInChildren<Button>(true)) Prefabs.Parts(button.gameObject, typeof(Image), typeof(Text));
            return prefab;
        }

        /// <summary>The screens the tests meet, as their prefabs hold them.</summary>
        private static void Screens()
        {
            // Screens that open along the tests' paths, such as UIReward, need no parts beyond
            // those ScreenPrefab adds.
            foreach (var screen in new[] { typeof(UINovice), typeof(UIOffline), typeof(UICheckIn), typeof(UILuckyDraw), typeof(UIReward) })
                ScreenPrefab(screen);
            // The reward screen's reward element needs its own state helper and text, besides the
            // state helper at the screen's root.
            Prefabs.Parts(ScreenPrefab<UIQuestReward>(typeof(UIStateHelper)).GetComponent<UIQuestReward>().reward, typeof(UIStateHelper), typeof(TMPro.TextMeshProUGUI));
            Prefabs.Parts(ScreenPrefab<UIMainQuest>().GetComponent<UIMainQuest>().reward, typeof(UIStateHelper), typeof(TMPro.TextMeshProUGUI));
        }

        /// <summary>The quest screen's prefab: its two tabs and its rows.</summary>
        private static void QuestScreen()
        {
            var prefab = ScreenPrefab<UIQuest>(typeof(UIStateHelper));
            // The tab page is a private field, so it is read by reflection.
            var page = (UITogglePage)typeof(UIQuest).GetField("page", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(prefab.GetComponent<UIQuest>());
            // Tabs are added only when the page has none, so a second call within one test reuses
            // the first tabs instead of adding more.
            if (page.toggles.Length == 0)
                page.toggles = new[] { "Quest", "Achievement" }.Select(tab =>
                    new UITogglePage.ToggleInfo { name = tab, toggle = Prefabs.Child(prefab.transform, tab, typeof(Toggle)).GetComponent<Toggle>(), isDefault = tab == "Quest" }).ToArray();
            // The achievement list's row template is the UIAchievementItem placeholder with a
            // state helper.
            prefab.transform.Find("achievementView").GetComponent<ScrollView>().itemTemplate = Prefab(nameof(UIAchievementItem), typeof(UIStateHelper));
            // Quest rows are clickable, and each row's reward element gets a state helper and
            // text.
            var row = Prefab(nameof(UIQuestItem), typeof(Button));
            Prefabs.Parts(row.GetComponent<UIQuestItem>().reward, typeof(UIStateHelper), typeof(TMPro.TextMeshProUGUI));
            prefab.transform.Find("questView").GetComponent<ScrollView>().itemTemplate = row;
        }

        /// <summary>Opens the main screen as the hotel scene shows it; the other screens wait for it.</summary>
        private static UIMain OpenMain(TestGame game)
        {
            // The hotel scene's camera, whose InGameCamera prefab is not in the repository.
            if (!CameraController.instance)
                Prefabs.Camera();
            // Moves the rent-power bar under its own panel, which UIMain hides while no power is
            // rented.
            var main = Prefabs.Main();
            // Adds an Animator, a Canvas and button parts to the main screen's prefab.
            ScreenPrefab<UIMain>(typeof(Animator));
            Prefabs.Part<UIStateHelper>(main.GetComponentInChildren<UIActivityButton>(true).gameObject);
            // The pocket gets a Canvas of its own.
            Prefabs.Part<Canvas>(main.pocket.gameObject);
            // The check-in and other screens that open over the main screen need their prefabs
            // ready before it opens.
            Screens();
            UIManager.instance.OpenUI<UIMain>();
            // 30 frames let the main screen open and the screens that follow it appear.
            game.Frames(30);
            // The novice guide's prefab is not in the repository: its screen is closed as the guide's end would.
            if (UIController<UINovice>.IsUIOpen) UIController<UINovice>.CloseUI();
            game.Frames(30);
            // The opened instance, not the prefab, so callers can reach its children.
            return UIController<UIMain>.Instance;
        }

        /// <summary>
        /// The current hotel's coins, read before and after an action to compare rewards.
        /// </summary>
        private static double Coins => HotelData.Data.Coin.RCoin.Value;

        /// <summary>
        /// The player's single records outlive a TestGame (it lets go of PlayerData only): the next read loads the
        /// current save folder's.
        /// </summary>
        private static void FreshPlayerRecords()
        {
            // Disposing the records makes the next read load them from the current save folder.
            // For check-in this means a fresh record with day one still claimable.
            CheckInData.Data.Dispose();
            LuckyDrawData.Data.Dispose();
        }

        [Fact]
        public void Job11_a_claimed_main_quest_pays_its_reward_and_advances_the_main_step()
        {
            using var game = TestGame.Start(run: true);
            Screens();
            // A new game starts on main step 1.
            Assert.Equal(1, HotelData.Quest.StepQuest.Value.id);
            // Levelling up the bed in room 1001 and item 501001 in room 5001 completes quest 1.
            var bed = HotelData.Data.GetRooms(true).First(r => r.id == 1001).items.First(i => i.ItemType == ItemType.Bed);
            Assert.True(bed.TryLevelUp(out var next));
            bed.LevelUp(next);
            var generator = HotelData.Data.GetRooms(true).First(r => r.id == 5001).items.First(i => i.id == 501001);
            Assert.True(generator.TryLevelUp(out next));
            generator.LevelUp(next);
            Assert.True(HotelQuest.IsCompleted(1));
            Assert.True(HotelQuest.IsIdle(9)); // a main quest completes only as the step

            var coins = Coins;
            UIController<UIMainQuest>.OpenUI(); // UIMain.OnClickMainQuest
            game.Frames(30);
            // The claim ends quest 1, adds its 500 coins and moves the main step to 2.
            UIController<UIMainQuest>.Instance.receive.onClick.Invoke();
            Assert.True(HotelQuest.IsEnd(1));
            Assert.Equal(coins + 500, Coins);
            Assert.Equal(2, HotelData.Quest.StepQuest.Value.id);
        }

        [Fact]
        public void Job12_the_manager_count_achievement_completes_and_its_row_claims_the_reward_once()
        {
            using var game = TestGame.Start(run: true);
            Screens();
            QuestScreen();
            // One manager leaves achievement 5 idle. A second completes it.
            PlayerData.Data.AddNewOperator(1);
            Assert.Equal(QuestStatus.Idle, PlayerData.Data.GetAchievementStatus(5));
            PlayerData.Data.AddNewOperator(2);
            Assert.Equal(QuestStatus.Complete, PlayerData.Data.GetAchievementStatus(5));

            UIController<UIQuest>.OpenUI(); // UIMain.OnClickQuest
            game.Frames(30);
            var quest = UIController<UIQuest>.Instance;
            // Switching to the achievement tab shows the achievement rows.
            quest.transform.Find("Achievement").GetComponent<Toggle>().isOn = true;
            var row = quest.GetComponentsInChildren<UIAchievementItem>().Single(r => r.description.text == "Have 2 managers");
            var gems = PlayerData.Data.Gems.RGems.Value;
            // The first click on the row opens the reward screen, and its receive button pays the
            // reward.
            row.receive.onClick.Invoke();
            game.Frames(30);
            UIController<UIQuestReward>.Instance.receiveButton.onClick.Invoke();
            // A second click on the already claimed row opens no reward screen and adds no gems,
            // so the total rises by 20 only once.
            row.receive.onClick.Invoke();
            game.Frames(30);
            Assert.False(UIController<UIQuestReward>.IsUIOpen);
            Assert.Equal(gems + 20, PlayerData.Data.Gems.RGems.Value);
            Assert.Equal(QuestStatus.End, PlayerData.Data.GetAchievementStatus(5));
        }

        [Fact]
        public void Job13_the_first_load_opens_the_check_in_and_its_claim_pays_day_one_once()
        {
            using var game = TestGame.Start(run: true);
            // With fresh records the first load counts as a day that can be checked in, so the
            // check-in screen opens with the main screen.
            FreshPlayerRecords();
            OpenMain(game);
            Assert.True(UIController<UICheckIn>.IsUIOpen);
            var checkIn = UIController<UICheckIn>.Instance;
            var coins = Coins;
            checkIn.receive.onClick.Invoke();
            // The second click pays nothing: coins rise by 500 once and the record stays at day 1.
            checkIn.receive.onClick.Invoke();
            Assert.Equal(coins + 500, Coins);
            Assert.Equal(1, CheckInData.Data.day);
            Assert.False(CheckInData.Data.CanCheckIn());
        }

        [Fact]
        public void Job18_a_coin_prize_of_the_lucky_draw_is_paid_when_the_wheel_stops()
        {
            using var game = TestGame.Start(run: true);
            Screens();
            FreshPlayerRecords();
            // One slot for each LuckyItem value, so any prize the draw picks has a slot.
            ScreenPrefab<UILuckyDraw>().GetComponent<UILuckyDraw>().slots = Enum.GetValues<ConfigLuckyDraw.LuckyItem>()
                .Select(item => new ItemSlot { item = item }).ToArray();
            // Ad-driven buttons need an initialised ad adapter; a DummyAd serves them here.
            SDK.AdAdapter.instance.Init(new SDK.DummyAd());
            UIController<UILuckyDraw>.OpenUI(); // UIMain.OnClickLuckyDraw
            game.Frames(30);
            var coins = Coins;
            UnityEngine.Random.InitState(2); // the tier-1 pick of this seed is the coin prize
            UIController<UILuckyDraw>.Instance.OnClickDraw();
            // A longer frame step lets the wheel's spin end within the 1000 frames RunUntil
            // allows.
            Player.FrameStep = 0.1f;
            Assert.True(Player.RunUntil(() => Coins != coins, 1000));
            // The coin prize is 500.
            Assert.Equal(coins + 500, Coins);
        }

        [Fact]
        public void Job33_the_main_screen_badges_quests_and_buildable_rooms_and_the_quest_screen_clears_its_badge()
        {
            using (TestGame.Start(run: true)) { } // a hotel that ran and went, as before a hotel switch
            using var game = TestGame.Start(run: true);
            // Adds the quest screen's tabs and rows, which the quest button opens below.
            QuestScreen();
            // 3300 coins, the amount the badge counts below are based on.
            HotelData.Data.SetMoney(3300);
            var main = OpenMain(game);
            // The quest badge on the main screen's quest button shows one pending item.
            var quest = RedDotSystem.instance.GetOrCreateTree("Quest").nodes["UIMain/QuestButton"];
            Assert.Equal(1, quest.number);
            Assert.True(quest.leave.icon.gameObject.activeSelf);
            // 3300 coins build a guest room, the restaurant and the laundry: a badge each, summed on the stats button
            var build = RedDotSystem.instance.GetOrCreateTree("Build").nodes["UIMain/StatsButton"];
            Assert.Equal(3, build.number);

            // Opening the quest screen from the main screen's button clears its badge number and
            // hides its icon.
            main.transform.Find("btnQuest").GetComponent<Button>().onClick.Invoke();
            game.Frames(30);
            Assert.Equal(0, quest.number);
            Assert.False(quest.leave.icon.gameObject.activeSelf);

            // The laundry built, a coin earned a second later: the 2101 coins build the guest room only.
            HotelData.Data.BuildNewRoom(6001);
            game.Frames(70);
            // The badge count is read right after the money change, with no frames run in between.
            HotelData.Data.AddMoney(1);
            Assert.Equal(1, build.number);
        }

        [Fact]
        public void The_quest_list_orders_the_shown_free_quests_and_a_completed_one_pays_its_reward_times_N_by_ad_once()
        {
            using var game = TestGame.Start(run: true);
            Screens();
            SDK.AdAdapter.instance.Init(new SDK.DummyAd());
            // Levelling up the TV in room 1001 completes quest 5.
            var tv = HotelData.Data.GetRooms(true).First(r => r.id == 1001).items.First(i => i.ItemType == ItemType.Tv);
            Assert.True(tv.TryLevelUp(out var next));
            tv.LevelUp(next);
            Assert.True(HotelQuest.IsCompleted(5));
            QuestScreen();
            UIController<UIQuest>.OpenUI(); // UIMain.OnClickQuest
            game.Frames(30);
            var rows = UIController<UIQuest>.Instance.GetComponentsInChildren<UIQuestItem>();
            // The quest list's rows in their shown order.
            Assert.Equal(new[] { "Build the laundry", "Hire a waiter for the restaurant", "Run an ad campaign", "Switch on a TV" },
                rows.Select(r => r.title.text));
            // The completed TV quest is the last row and is marked complete.
            Assert.True(rows[3].completeStatus.isOn);

            var coins = Coins;
            // Opens the reward screen for the completed quests.
            ClassSingleton<QuestSystem>.instance.NotifyCompleteQuests(true);
            game.Frames(30);
            // The video button claims through the DummyAd.
            UIController<UIQuestReward>.Instance.video.onClick.Invoke();
            // The reward is 300 coins times the configured video multiplier.
            Assert.Equal(coins + 300 * ConfigVariable.GetQuestVideoX(), Coins);
            Assert.True(HotelQuest.IsEnd(5));
            // Quest 5 has already ended, so ending it again returns false and pays nothing more.
            Assert.False(DataHelper.EndQuest(5));
        }

        [Fact]
        public void An_ad_campaign_completes_the_ad_quest_and_only_a_newspaper_one_the_newspaper_achievement()
        {
            using var game = TestGame.Start(run: true);
            // Ad 2 completes quest 8 but leaves achievement 4 idle. Only ad 1 then completes that
            // achievement.
            Assert.True(Singleton<HotelManager>.instance.StartAd(2, null));
            Assert.True(HotelQuest.IsCompleted(8));
            Assert.Equal(QuestStatus.Idle, PlayerData.Data.GetAchievementStatus(4));
            Assert.True(Singleton<HotelManager>.instance.StartAd(1, null));
            Assert.Equal(QuestStatus.Complete, PlayerData.Data.GetAchievementStatus(4));
        }

        [Fact]
        public void A_check_in_by_ad_pays_double_and_a_day_later_the_next_day_pays()
        {
            using var game = TestGame.Start(run: true);
            FreshPlayerRecords();
            OpenMain(game);
            SDK.AdAdapter.instance.Init(new SDK.DummyAd());
            var checkIn = UIController<UICheckIn>.Instance;
            var coins = Coins;
            // The ad claim pays day one twice: 2 × 500.
            checkIn.doubleReceive.onClick.Invoke();
            Assert.Equal(coins + 2 * 500, Coins);

            // Moving the last check-in back one day makes the next day claimable.
            CheckInData.Data.lastCheckInTime -= TimeSpan.TicksPerDay;
            Assert.True(CheckInData.Data.CanCheckIn());
            checkIn.receive.onClick.Invoke();
            // Day two pays 1000, so coins rise by 1000 from 2 × 500 and the record moves to day 2.
            Assert.Equal(coins + 2 * 500 + 1000, Coins);
            Assert.Equal(2, CheckInData.Data.day);
        }

        [Fact]
        public void Job11_the_quest_screen_reopened_while_it_closes_finishes_the_close_and_stays_open()
        {
            using var game = TestGame.Start(run: true);
            Screens();
            QuestScreen();
            UIController<UIQuest>.OpenUI(); // UIMain.OnClickQuest
            game.Frames(30);
            var closed = false;
            // Starts the close with a callback, so the test can see whether the close finished.
            UIController<UIQuest>.CloseUI(false, () => closed = true);
            game.Frames(5); // the close animation takes 0.3 s
            // Reopens while the close animation is still running.
            UIController<UIQuest>.OpenUI();
            game.Frames(30);
            // The interrupted close still ran its callback, and the screen ended up open.
            Assert.True(closed);
            Assert.True(UIController<UIQuest>.IsUIOpen);
        }
    }
}
