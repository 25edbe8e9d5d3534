using System;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;
using GameCode;
using GameCode.AI.Tasks;
using GameCode.Data;
using GameCode.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs 7–10 and 16: guests, the rooms' income, dirt and wages, collecting coins, the ad campaign, the sponsor.
    /// The hotel scene is not written: the rooms these jobs need are made from their placeholder prefabs and built as
    /// Game.LoadingBuildMap builds them; guests and cars, whose prefabs are art not in the repository, arrive as data.
    /// </summary>
    public class GuestTests
    {
        private static TimeSystem Clock => ClassSingleton<TimeSystem>.instance;

        private static double Coin => HotelData.Data.GetCoin;

        private static T Placeholder<T>() where T : Component =>
            Addressables.InstantiateAsync(typeof(T).Name).WaitForCompletion().GetComponent<T>();

        /// <summary>Guest rooms 1001 (single) and 1002 (double) and parking lot 4001 with its sign, built as the map is.</summary>
        private static RoomGuest[] BuildRooms(int workSlots = 0)
        {
            var rooms = new[] { 1001, 1002 }.Select(id =>
            {
                var room = Placeholder<RoomGuest>();
                room.roomId = id;
                room.workSlots = new WorkSlot[workSlots];
                return room;
            }).ToArray();
            var parking = Placeholder<RoomParking>();
            parking.roomId = 4001;
            Placeholder<RoomMonitor>().transform.SetParent(parking.transform);
            RoomManager.instance.InitAndBuild();
            RoomManager.instance.OnInitialized();
            return rooms;
        }

        /// <summary>A group of walkers arrives; the spawn of its guests' models fails later (no art), the group stays.</summary>
        private static GuestGroup Arrive(int size)
        {
            _ = HotelManager.instance.SpawnWalkers(size, false, Vector2.zero);
            return HotelManager.instance.FindGroup(HotelData.Guest.groups.Last().id);
        }

        [Fact]
        public void Job07_a_guest_group_checks_in_to_a_free_room_of_its_size_and_checks_out_at_its_time()
        {
            using var game = TestGame.Start(run: true);
            var hotel = HotelManager.instance;
            var group = Arrive(2);
            Assert.True(hotel.CheckIn(group));
            var room = HotelData.GuestRoom.FindGuestRoom(1002); // the double room: the single one is too small
            Assert.Equal(room.id, group.data.roomId);
            Assert.Same(group.data, room.GuestGroup);
            Assert.False(group.TimeToCheckOut());
            Clock.SetTime(new TimeSpan(1, 11, 0, 1)); // the next day, past check-out time (ConfigGame)
            Assert.True(group.TimeToCheckOut());
            Assert.True(hotel.CheckOut(group));
            Assert.True(room.Empty);
            Assert.False(group.IsCheckedIn);
        }

        [Fact]
        public void Check_in_is_refused_without_a_free_clean_room_of_the_size_and_check_out_without_a_check_in()
        {
            using var game = TestGame.Start(run: true);
            var hotel = HotelManager.instance;
            Assert.True(hotel.CheckIn(Arrive(2)));
            Assert.False(hotel.CheckIn(Arrive(2))); // no other unlocked room holds two
            HotelData.GuestRoom.FindGuestRoom(1001).DirtRoom();
            var single = Arrive(1);
            Assert.False(hotel.CheckIn(single));
            Assert.False(hotel.CheckOut(single));
        }

        [Fact]
        public void A_checked_in_group_comes_back_in_its_room_with_the_hotel()
        {
            string folder;
            int id;
            using (var game = TestGame.Start(run: true))
            {
                folder = game.SaveFolder;
                var group = Arrive(1);
                HotelManager.instance.CheckIn(group);
                id = group.Id;
            }

            using var again = TestGame.Start(folder);
            Assert.Equal(1001, HotelManager.instance.FindGroup(id).data.roomId);
            Assert.False(HotelData.GuestRoom.FindGuestRoom(1001).Empty);
        }

        [Fact]
        public void Guests_arrive_when_the_spawn_time_scaled_by_traffic_is_due()
        {
            using var game = TestGame.Start(run: true);
            // The scene's walk-in point and road: the hotel's weights pick walking or driving.
            new GameObject("Map").AddComponent<MapHelper>().walkSpawnPoints = new[] { new SpawnPoint { place = new PosDir[1] } };
            new GameObject("Roads").AddComponent<RoadManager>().roads = new[] { new RoadManager.Road() };
            HotelManager.instance.StartAd(1, null);
            // guestSpawnCd 1800 game seconds at traffic 1.1: 819 frames of 2 game seconds (900 at traffic 1).
            Assert.False(Player.RunUntil(() => HotelData.Guest.groups.Count > 0, 810));
            Assert.True(Player.RunUntil(() => HotelData.Guest.groups.Count > 0, 20));
        }

        [Fact]
        public void Job08_a_checked_in_room_pays_each_hour_and_gets_dirty_at_get_up_time()
        {
            using var game = TestGame.Start(run: true);
            var rooms = BuildRooms();
            HotelManager.instance.CheckIn(Arrive(1));
            var coin = Coin;
            Player.FrameStep = 1; // 120 game seconds a frame
            Player.RunUntil(() => Clock.Now.Hours == 9, 40);
            Assert.Equal(coin + 30, Coin); // room 1001: gain 20 and its bed's 10; the double room is empty
            Clock.SetTime(new TimeSpan(1, 6, 0, 0));
            Player.RunUntil(() => Clock.Now.Minutes > 30, 20); // get-up time 06:30
            Assert.True(rooms[0].IsDirty);
            Assert.False(rooms[1].IsDirty);
            // A cleaner's tasks: find the dirty room, clean it.
            var find = new FindDirtyRoom { dirtyRoom = new SharedRoom(), position = new SharedVector2() };
            Assert.Equal(TaskStatus.Success, find.OnUpdate());
            Assert.Equal(TaskStatus.Success, new CleanRoom { room = find.dirtyRoom }.OnUpdate());
            Assert.False(rooms[0].IsDirty);
        }

        [Fact]
        public void Wages_are_paid_once_a_day_for_each_employee_of_a_room_type()
        {
            using var game = TestGame.Start(run: true);
            foreach (var room in BuildRooms(workSlots: 1))
                room.roomData.employees.Add(new EmployeeData { id = 10011, roomId = room.roomId }); // a housekeeper: 40
            Clock.SetTime(new TimeSpan(0, 23, 59, 0));
            var coin = Coin;
            Player.FrameStep = 1;
            Player.RunUntil(() => Clock.Now.Days == 1, 5); // guest rooms' wages are due at 00:00
            Assert.Equal(coin - 80, Coin);
        }

        [Fact]
        public void Job09_a_tap_on_a_guest_collects_a_coin_now_and_then_with_double_time_up_to_the_daily_cap()
        {
            using var game = TestGame.Start(run: true);
            // GuestController.OnPointerClick pays a checked-in guest's tap so; a guest can't be made (its HUD is art).
            var hotel = HotelData.Data;
            float coin = 0;
            for (var taps = 0; coin == 0 && taps < 1000; taps++)
                coin = hotel.CollectCoin();
            PlayerData.Data.AddDoubleTime();
            var before = Coin;
            HotelManager.instance.AddMoneyWithPop(coin, new GameObject("Guest"));
            Assert.Equal(before + 2, Coin);
            hotel.collectCoin = hotel.Map.maxCollectCoin;
            Assert.All(Enumerable.Range(0, 100), _ => Assert.Equal(0, hotel.CollectCoin()));
        }

        [Fact]
        public void The_spring_harvester_pays_only_ripe_rounds()
        {
            using var game = TestGame.Start(run: true);
            var harvester = Placeholder<Harvester>();
            var ripening = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { length = 1 } } };
            harvester.animator.runtimeAnimatorController = ripening; // as its prefab holds it
            harvester.useGameDeltaTime = false;
            float paid = 0;
            harvester.OnHarvest += h => paid += h.LastHarvestGains;
            harvester.Init(90, 300, 3);
            harvester.OnHarvestReap();
            Assert.Equal(0, paid);
            harvester.OnUpdate(100); // one round of three ripens
            harvester.OnHarvestReap();
            Assert.Equal(30, paid);
            Assert.Equal(60, harvester.TotalGains);
        }

        [Fact]
        public void Job10_an_ad_campaign_takes_its_price_and_raises_guest_traffic_and_stopping_it_ends_the_hourly_cost()
        {
            using var game = TestGame.Start(run: true);
            var page = Placeholder<UIAdvertisement>();
            var newspaper = new GameObject("Newspaper").AddComponent<Toggle>(); // the page's tab, wired as the prefab wires it
            newspaper.transform.SetParent(page.transform);
            newspaper.onValueChanged.AddListener(page.SelectNewspaper);
            page.OnStart(); // UIHotelManage.OpenAdPage
            var coin = Coin;
            var data = HotelData.Data;
            page.OnClickStartAd();
            Assert.Equal(coin - 200, Coin); // Newspaper: price 200, flow 0.1, 10 an hour
            Assert.Equal(1.1f, data.guestTraffic, 3);
            Assert.Equal(240, data.GetTotalAdCost());
            Assert.True(page.stopButton.activeSelf);
            page.OnClickStopAd();
            Assert.Equal(1, data.guestTraffic);
            Assert.Equal(0, data.GetTotalAdCost());
            Assert.False(page.stopButton.activeSelf);
        }

        [Fact]
        public void An_ad_is_refused_without_its_price_or_while_it_runs_and_only_a_running_ad_stops()
        {
            using var game = TestGame.Start(run: true);
            var hotel = HotelManager.instance;
            Assert.False(hotel.StartAd(4, null)); // Online: 3000, the hotel has 2000
            Assert.False(hotel.StopAd(1, null));
            Assert.True(hotel.StartAd(1, null));
            Assert.False(hotel.StartAd(1, null));
            Assert.Equal(1800, Coin);
        }

        [Fact]
        public void Job16_the_night_sponsor_skips_to_get_up_time_and_the_clean_sponsor_cleans_the_guest_rooms()
        {
            using var game = TestGame.Start(run: true);
            SDK.AdAdapter.instance.Init(new SDK.DummyAd());
            var rooms = BuildRooms();
            rooms[0].GuestRoomData.DirtRoom();
            // The pop-up's prefab holds its name and its state helper.
            Prefabs.Screen<UISponsor>(typeof(UIStateHelper));
            Prefabs.Main();
            UIController<UIMain>.OpenUI();
            game.Frames(2);
            Clock.SetTime(new TimeSpan(1, 2, 0, 0)); // the guests sleep
            Sponsor("btnNight");
            Assert.Equal(new TimeSpan(1, 6, 30, 0), Clock.Now);
            Sponsor("btnClean");
            Assert.False(rooms[0].IsDirty);
        }

        /// <summary>Taps the main screen's sponsor button, then the pop-up's video button.</summary>
        private static void Sponsor(string button)
        {
            UIController<UIMain>.Instance.transform.Find(button).GetComponent<Button>().onClick.Invoke();
            Player.RunFrames(2);
            UIController<UISponsor>.Instance.OnClickVideo();
        }

        [Fact]
        public void The_sponsor_prize_is_a_share_of_a_day_s_income_or_the_hotel_s_base_prize()
        {
            using var game = TestGame.Start(run: true);
            BuildRooms();
            var data = HotelData.Data;
            Assert.Equal(200, data.CalcSponsorPrize());
            HotelManager.instance.CheckIn(Arrive(1));
            var day = data.GetGuestRoomStatsIncome() + data.GetServeRoomStatsIncome() + data.GetParkingHourGain() * 24;
            Assert.InRange(data.CalcSponsorPrize(), day * 0.05f, day * 0.3f);
        }
    }
}
