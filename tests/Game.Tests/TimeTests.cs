/*
 * Tests the hotel's clock, offline earnings, double time and charity by starting game processes
 * through TestGame, running frames of the player loop and checking coins, gems, screens and clock
 * state. Offline earnings come from one start that saves and is disposed, an edit that moves the
 * saved realTime back, and a second start on the same folder. The restart tests work the same way,
 * reusing the save folder. BuildParking stands in for the parking room's setup, which TestGame
 * skips along with the other map-building stages.
 */
using System;
using System.IO;
using Config;
using Core;
using GameCode;
using GameCode.Data;
using GameCode.UI;
using Newtonsoft.Json.Linq;
using SDK;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 14 (offline earnings), 15 (double time), 17 (the game clock, day and night) and 36 (bankruptcy charity).</summary>
    public class TimeTests
    {
        /// <summary>
        /// The parking lot's slots, which the scene's parking room sets up when the map is built, each holding the
        /// saved car of its place (the offline earnings count them).
        /// </summary>
        internal static void BuildParking()
        {
            var parking = (ParkingRoomData)HotelData.Data.FindRoomOfType(RoomType.ParkingRoom);
            parking.InitParkingSlots();
            // Each slot takes the saved car whose locateId equals the slot's index, so the car
            // ReturnAfter parks at place 1 ends up in slot 1.
            foreach (var slot in parking.ParkingSlots) slot.carData = HotelData.Guest.FindCarOfLocateId(slot.index);
        }

        /// <summary>
        /// A first start that checks a guest in with the car parked at place 1 (income while away), then leaves the hotel for the given time (the
        /// save's leaving time moved back), then the next start, run on to the offline screen.
        /// </summary>
        private static TestGame ReturnAfter(TimeSpan away, uint gems = 0)
        {
            string folder;
            // The using block disposes the first game before its save file is edited, so the next
            // start reads the hotel back from disk rather than from memory.
            using (var first = TestGame.Start(run: true))
            {
                folder = first.SaveFolder;
                var car = HotelData.Guest.SpawnCarDrivingGuests(1);
                // Place 1 is the slot index BuildParking matches on the next start, so this car
                // counts toward parking income while away.
                car.locateId = 1;
                HotelData.Guest.CheckIn(car.GroupData);
                // The gems arrive as a uint and AddGems takes an int; the two-hour test passes 20,
                // enough for the gems button.
                PlayerData.Data.AddGems((int)gems);
                // Sent as the app does when it goes to the background, while the game still runs
                // and before disposal.
                Player.SendApplicationPause(true);
            }

            var file = Path.Combine(folder, "Save", "Local", "Hotel_1001", "HotelTime.json");
            var time = JObject.Parse(File.ReadAllText(file));
            // realTime is in ticks, so two hours away subtracts 2 × 3600 × 10,000,000 =
            // 72,000,000,000 from the saved leaving time.
            time["realTime"] = (long)time["realTime"] - away.Ticks;
            File.WriteAllText(file, time.ToString());
            // built runs where BuildMap would, so the parking slots hold their cars before the
            // offline earnings are counted and the offline screen's prefab can be found.
            var game = TestGame.Start(folder, run: true, built: () => { BuildParking(); Prefabs.Screen<UIOffline>(); }); // the screen's prefab names it
            // Two frames let the offline screen open.
            game.Frames(2);
            return game;
        }

        [Fact]
        public void Job14_on_return_the_offline_screen_shows_the_earnings_and_gems_double_the_gain()
        {
            using var game = ReturnAfter(TimeSpan.FromHours(2), gems: 20);
            var offline = HotelData.Data.offlineData;
            var coins = HotelData.Data.GetCoin;
            Assert.True(UIController<UIOffline>.IsUIOpen);
            Assert.True(offline.totalGain > 0 && offline.totalCost > 0);
            // Gain and cost count the same days: their ratio is the day's income (parking's hourly gain for 24 hours) to its costs.
            var data = HotelData.Data;
            Assert.True(data.GetParkingHourGain() > 0);
            Assert.Equal((data.GetGuestRoomStatsIncome() + data.GetServeRoomStatsIncome() + data.GetParkingHourGain() * 24) / (data.GetTotalSalary() + data.GetTotalAdCost()),
                offline.originTotalGain / offline.totalCost, 3);

            UIController<UIOffline>.Instance.gemsButton.onClick.Invoke();
            game.Frames(30); // the close animation
            // Gems double only the gain and still charge the cost once: with an origin gain of
            // 1000 and a cost of 300, coins rise by 1700.
            Assert.Equal(coins + 2 * offline.originTotalGain - offline.totalCost, HotelData.Data.GetCoin, 3);
            // The 20 gems added before leaving are gone afterward.
            Assert.Equal(0u, PlayerData.Data.GetGems);
            Assert.False(UIController<UIOffline>.IsUIOpen);
        }

        [Fact]
        public void Offline_time_is_capped_gems_are_needed_the_ad_cuts_the_cost_and_the_result_is_paid_once()
        {
            using var game = ReturnAfter(TimeSpan.FromHours(30));
            var offline = HotelData.Data.offlineData;
            var coins = HotelData.Data.GetCoin;
            // Thirty hours is past the cap, so offlineTime is clamped to MaxOfflineHours, checked
            // to two decimal places.
            Assert.Equal(ConfigVariable.MaxOfflineHours(), offline.offlineTime.TotalHours, 2);

            var screen = UIController<UIOffline>.Instance;
            // No gems were added in this test, so the gems button does nothing: the screen stays
            // open and totalGain is not doubled.
            screen.gemsButton.onClick.Invoke();
            Assert.True(UIController<UIOffline>.IsUIOpen);
            Assert.Equal(offline.originTotalGain, offline.totalGain);

            AdAdapter.instance.Init(new DummyAd());
            screen.videoButton.onClick.Invoke();
            game.Frames(30);
            // After the video, coins rise by totalGain alone, with no cost subtracted.
            Assert.Equal(coins + offline.totalGain, HotelData.Data.GetCoin, 3);
            // A second claim returns false and pays nothing, which the unchanged coins that follow
            // confirm.
            Assert.False(HotelData.Data.UseOfflineData());
            Assert.Equal(coins + offline.totalGain, HotelData.Data.GetCoin, 3);
        }

        [Fact]
        public void Job15_an_ad_in_the_double_time_screen_doubles_income_until_the_time_runs_out()
        {
            using var game = TestGame.Start(run: true);
            AdAdapter.instance.Init(new DummyAd());
            UIController<UIDoubleTime>.OpenUI();
            game.Frames(2);
            UIController<UIDoubleTime>.Instance.videoButton.onClick.Invoke();
            game.Frames(2);

            var coins = HotelData.Data.GetCoin;
            Singleton<HotelManager>.instance.AddMoneyWithPop(100, new GameObject("Guest"));
            // While double time runs, income is multiplied by DoubleData.times; with times 2, the
            // 100 coins pay 200.
            Assert.Equal(coins + 100 * PlayerData.Data.DoubleData.times, HotelData.Data.GetCoin);

            Player.FrameStep = 60;
            // At 60 seconds a frame, addTime / 60 + 1 frames outlasts the double time; addTime 900
            // gives 16 frames, or 960 seconds.
            game.Frames((int)(PlayerData.Data.DoubleData.addTime / 60) + 1);
            coins = HotelData.Data.GetCoin;
            Singleton<HotelManager>.instance.AddMoneyWithPop(100, new GameObject("Guest"));
            Assert.Equal(coins + 100, HotelData.Data.GetCoin);
        }

        [Fact]
        public void Double_time_adds_up_to_its_cap_and_what_is_left_counts_on_after_a_restart()
        {
            string folder;
            float left;
            using (var game = TestGame.Start(run: true))
            {
                folder = game.SaveFolder;
                // Ten additions overshoot the cap, so the time left is held at maxTime.
                for (var i = 0; i < 10; i++) PlayerData.Data.AddDoubleTime();
                Assert.Equal(PlayerData.Data.DoubleData.maxTime, PlayerData.Data.leftDoubleTime);
                Player.FrameStep = 60;
                // Ten frames of 60 seconds use up 600 seconds of double time.
                game.Frames(10);
                left = PlayerData.Data.leftDoubleTime;
                Player.SendApplicationPause(true);
            }

            using (var game = TestGame.Start(folder, run: true, built: BuildParking))
            {
                Player.FrameStep = 60;
                game.Frames(10);
                // The restart uses another 600 seconds; the 0 is the number of decimal places
                // compared.
                Assert.Equal(left - 600, PlayerData.Data.leftDoubleTime, 0);
                // Time is still left, so the doubling factor is still in effect after the restart.
                Assert.Equal(PlayerData.Data.DoubleData.times, PlayerData.Data.GetDoubles);
            }
        }

        [Fact]
        public void Job17_the_clock_starts_at_the_hotels_start_time_and_night_lasts_from_six_pm_to_six_am()
        {
            using var game = TestGame.Start(run: true);
            var start = Tools.ToSeconds(ConfigHotel.FindOfId(1001).startTime);
            // The clock starts at the hotel's configured start time, with up to 10 seconds allowed
            // for the frames the start ran.
            Assert.InRange(TimeSystem.seconds, start, start + 10);
            Assert.False(NightSystem.instance.AtNight);

            Player.FrameStep = 1; // 120 game seconds a frame
            // Integer division stops short of 18:00: from 8:00 (28,800 s), (64,800 − 28,800) / 120
            // = 300 frames, and a start that is not on a 120-second step lands less than one frame
            // before six pm, in hour 17.
            game.Frames((18 * 3600 - TimeSystem.seconds) / 120);
            Assert.Equal(17, TimeSystem.Hour);
            Assert.False(NightSystem.instance.AtNight);
            game.Frames(1);
            Assert.True(NightSystem.instance.AtNight);

            // 360 frames × 120 s = 43,200 s, twelve hours, which carries the clock from just past
            // six pm to just past six am.
            game.Frames(12 * 30);
            Assert.Equal(6, TimeSystem.Hour);
            Assert.False(NightSystem.instance.AtNight);
        }

        [Fact]
        public void Job36_a_cost_that_empties_the_coins_brings_the_charity_as_often_as_configured_and_the_count_is_kept()
        {
            string folder;
            // Started without run, so only the save data is loaded, which is all CostMoney and the
            // coin balance need.
            using (var game = TestGame.Start())
            {
                folder = game.SaveFolder;
                for (var i = 0; i < ConfigVariable.GetCharityTimes(); i++)
                {
                    var coins = HotelData.Data.GetCoin;
                    // Spending 100 more than the balance takes only what there was, and the
                    // charity then sets the coins to the configured amount.
                    Assert.Equal(-coins, HotelData.Data.CostMoney(coins + 100)); // the real change: all there was
                    Assert.Equal(ConfigVariable.GetCharityCoin(), HotelData.Data.GetCoin);
                }
                // The saved charity count has to reach disk before disposal so that the next start
                // sees it used up.
                SaveSystem.instance.SaveDirtyGameData();
            }

            using (TestGame.Start(folder))
            {
                // With every charity spent, emptying the coins leaves them at zero.
                HotelData.Data.CostMoney(HotelData.Data.GetCoin);
                Assert.Equal(0, HotelData.Data.GetCoin);
            }
        }

        [Fact]
        public void Job16_skipping_the_night_runs_each_timed_event_from_the_clocks_second_to_the_get_up_time_once()
        {
            using var game = TestGame.Start(run: true);
            var clock = ClassSingleton<TimeSystem>.instance;
            // One counter per event, so each event's run count can be checked separately.
            var runs = new int[2];
            clock.AddTimeEvent(new TimeAction { timeId = 20000, action = () => runs[0]++ });
            clock.AddTimeEvent(new TimeAction { timeId = 40000, action = () => runs[1]++ });
            clock.SetTime(new TimeSpan(2, 0, 0)); // the clock reaches 2:00 and runs its event
            Singleton<HotelManager>.instance.SkipNight();
            Assert.Equal(Tools.ToSeconds(ConfigGame.Config.getUpTime), TimeSystem.seconds);
            Assert.Equal(new[] { 1, 1 }, runs);
        }
    }
}
