using System;
using System.Linq;
using System.Reflection;
using Config;
using GameCode;
using GameCode.Data;
using GameCode.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Jobs 3-6 and 34: building rooms, upgrading and renting items, staff, the stats and timeline
    /// views. Rooms and items are scene objects: each test makes the ones it needs.
    /// </summary>
    public class HotelBuildTests
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// A room of the hotel scene with a RoomItem at each of its items' places, registered by
        /// Awake and set up as the map build does (InitRoom; items get their data); a staffed
        /// room's schedules start as HotelStart starts them.
        /// </summary>
        private static T MakeRoom<T>(int roomId) where T : Room
        {
            var room = Prefabs.SceneObject<T>(null, r => r.roomId = roomId);
            var items = HotelData.Data.FindRoomData(roomId).items;
            foreach (var item in items)
                Prefabs.SceneObject<RoomItem>(room.transform, i => i.locateId = item.locateId).gameObject.SetActive(true);
            room.gameObject.SetActive(true);
            room.InitRoom();
            foreach (var roomItem in room.roomItems) roomItem.ItemData = items.First(d => d.locateId == roomItem.locateId);
            if (room.GetComponent<RoomScheduler>() is { } scheduler)
            {
                scheduler.InitSchedules();
                scheduler.RegisterSchedules();
                scheduler.StartAt(TimeSystem.timeId);
            }
            return room;
        }

        /// <summary>The hotel screen, its build rows holding what the row prefab has (state helpers, the price tag).</summary>
        private static UIHotelManage OpenHotelScreen(TestGame game, Action<UIHotelManage> open)
        {
            var prefab = Prefabs.Screen<UIHotelManage>();
            var row = prefab.buildPage.itemPrefab;
            if (!row.buildButton.transform.Find("Price"))
            {
                foreach (var go in new[] { row.gameObject, row.deployButton.gameObject, row.deployPetButton.gameObject })
                    Prefabs.Part<UIStateHelper>(go);
                var price = Prefabs.Child(row.buildButton.transform, "Price");
                Prefabs.Part<UIStateHelper>(price);
                Prefabs.Child(price.transform, "Text", typeof(TextMeshProUGUI));
            }
            if (!prefab.GetComponentInChildren<UIHotelManageStats>(true))
                Prefabs.Part<UIStateHelper>(Object.Instantiate(Prefabs.Placeholder(nameof(UIHotelManageStats)), prefab.transform));
            UIHotelManage ui = null;
            UIController<UIHotelManage>.OpenUI(u => open(ui = u));
            game.Frames(30);
            return ui;
        }

        /// <summary>The room screen on a room, its prefab holding what the real one has.</summary>
        private static UIRoom OpenRoomScreen(TestGame game, Room room)
        {
            var prefab = Prefabs.Screen<UIRoom>();
            var info = prefab.GetComponentInChildren<UIRoomItemInfo>(true);
            if (!info.levelUpCost.GetComponent<UIStateHelper>())
            {
                Prefabs.Part<UIStateHelper>(info.gameObject);
                Prefabs.Part<StateMaster>(info.levelUpButton.gameObject);
                Prefabs.Part<UIStateHelper>(info.levelUpCost);
                Prefabs.Child(info.levelUpCost.transform, "Text", typeof(TextMeshProUGUI));
                // Each shown or hidden line sits in a row of its own.
                foreach (Component line in new Component[] { info.time, info.money, info.rentFill })
                    line.transform.SetParent(Prefabs.Child(info.transform, "Row").transform);
                prefab.GetComponentInChildren<UIRoomItemGridItem>(true).gameObject.AddComponent<Toggle>();
                var avatar = prefab.GetComponentInChildren<UIHireAndFire>().avatarPrefab;
                avatar.AddComponent<Image>();
                Prefabs.Child(avatar.transform, "Image", typeof(Image));
            }
            UIRoom ui = null;
            UIController<UIRoom>.OpenUI(u => (ui = u).AsRoom(room));
            game.Frames(30);
            return ui;
        }

        /// <summary>The item tapped on the map (the camera's focus on it is left out), shown on the room screen.</summary>
        private static UIRoomItemInfo Select(UIRoom ui, RoomItem item)
        {
            RoomItem.selectedItem = item;
            ui.SelectGridItem(item);
            return ui.GetComponentInChildren<UIRoomItemInfo>(true);
        }

        [Fact]
        public void Job03_the_build_page_builds_the_next_room_for_its_price_and_power_and_raises_the_stars()
        {
            using var game = TestGame.Start(run: true);
            var data = HotelData.Data;
            data.SetMoney(20000);
            var room = MakeRoom<RoomMassage>(11001);
            var power = data.totalPowerCost.Value;

            var ui = OpenHotelScreen(game, u => UIHotelManage.OpenBuild(m => m.OpenBuildPage(true)));
            ui.buildPage.AllItems.Single(r => r.Rooms.Contains(room)).buildButton.onClick.Invoke();
            game.Frames(30);

            Assert.True(room.roomData.unlocked);
            Assert.Equal(20000 - 15000, data.GetCoin);
            Assert.Equal(power + 5 + 2, data.totalPowerCost.Value); // the room and its massage chair
            Assert.Equal(1, data.Stars);
            Assert.False(ui.IsOpen);
            // The main screen watches for a room to build while one is still locked.
            Assert.True(data.HasRoomUnBuilt());
            foreach (var locked in data.AllRooms) locked.unlocked = true;
            Assert.False(data.HasRoomUnBuilt());
        }

        [Fact]
        public void Job04_the_level_up_button_upgrades_the_selected_item_for_its_price()
        {
            using var game = TestGame.Start(run: true);
            var data = HotelData.Data;
            var room = MakeRoom<RoomGuest>(1001);
            var bed = room.roomItems.Single(i => i.locateId == 1);

            Select(OpenRoomScreen(game, room), bed).levelUpButton.onClick.Invoke();
            game.Frames(30);

            Assert.Equal(2, bed.ItemData.level);
            Assert.Equal(2000 - 300, data.GetCoin);
            Assert.Equal(300, data.currPlayerCost.Value);
        }

        [Fact]
        public void A_rented_item_is_bought_back_for_gems_and_kept_and_is_refused_without_them()
        {
            using var game = TestGame.Start(run: true);
            var room = MakeRoom<RoomGuest>(1001);
            var safe = room.roomItems.Single(i => i.locateId == 3);
            var info = Select(OpenRoomScreen(game, room), safe);
            Assert.True(safe.StartRent(null));

            info.levelUpButton.onClick.Invoke();
            Assert.True(safe.ItemData.InRent());

            PlayerData.Data.AddGems(25);
            info.levelUpButton.onClick.Invoke();
            game.Frames(5);
            Assert.False(safe.ItemData.InRent());
            Assert.Equal(1, safe.ItemData.level);
            Assert.Equal(25u - 20, PlayerData.Data.GetGems);
        }

        [Fact]
        public void Job05_an_ad_rents_the_next_item_level_and_power_rents_extra_supply_until_the_rent_time_ends()
        {
            using var game = TestGame.Start(run: true);
            SDK.AdAdapter.instance.Init(new SDK.DummyAd());
            HotelManager.instance.SetActive(false);
            var data = HotelData.Data;
            data.SetMoney(15000);
            Assert.True(HotelManager.instance.BuildNewRoom(MakeRoom<RoomMassage>(11001)));
            Assert.Equal(20, data.totalPowerCost.Value); // all of the supply
            var room = MakeRoom<RoomGuest>(1001);
            var safe = room.roomItems.Single(i => i.locateId == 3);
            var rent = Select(OpenRoomScreen(game, room), safe).videoRentButton;
            rent.onClick.Invoke(); // refused with a toast: the safe's next level needs power
            Assert.Equal(0, safe.ItemData.level);

            // The power room's rent bubble (art: only its click part), then the message's video button.
            Prefabs.Serve("Video/RentBubble", Prefabs.Placeholder(nameof(PointerClick)));
            Prefabs.Screen<UIMessage>(typeof(Canvas), typeof(UIStateHelper));
            var power = MakeRoom<RoomPower>(5001);
            game.Frames(2);
            var bubble = power.GetComponentsInChildren<PointerClick>().Single(c => !c.GetComponent<RoomItem>());
            var heard = 0;
            var heardPower = 0;
            using var buildButtons = data.SubscribeMoneyAndPowerChange(() => heard++);
            using var powerWatch = data.SubscribePowerChange(() => heardPower++);
            heard = heardPower = 0;
            var tap = new PointerEventData(EventSystem.current);
            bubble.OnPointerDown(tap);
            bubble.OnPointerClick(tap);
            game.Frames(2);
            UIController<UIMessage>.Instance.transform.Find("videoButton").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(20 + ConfigVariable.GetVideoRentPower(), data.totalPowerSupply.Value);
            Assert.True(heard > 0 && heardPower > 0);

            rent.onClick.Invoke();
            Assert.Equal(1, safe.ItemData.level);
            Assert.Equal(0u, PlayerData.Data.GetGems);
            Assert.Equal(21, data.totalPowerCost.Value);

            Player.FrameStep = 1;
            game.Frames(30 * 60 - 10);
            Assert.True(safe.ItemData.InRent());
            game.Frames(20);
            Assert.Equal(0, safe.ItemData.level);
            Assert.Equal(20, data.totalPowerSupply.Value);
            Assert.Equal(20, data.totalPowerCost.Value);
        }

        [Fact]
        public void Job06_the_room_screen_hires_the_next_employee_for_the_hire_cost_and_fires_the_last()
        {
            using var game = TestGame.Start(run: true);
            var data = HotelData.Data;
            var spring = MakeRoom<RoomSpring>(7001);
            var ui = OpenRoomScreen(game, spring);

            ui.HireRoomEmployee(); // the hire and fire buttons are wired to these in the prefab
            Assert.Equal(new[] { 70011, 70012 }, spring.roomData.employees.Select(e => e.id));
            Assert.Equal(2000 - 400, data.GetCoin);

            ui.FireRoomEmployee();
            Assert.Equal(new[] { 70011 }, spring.roomData.employees.Select(e => e.id));
            Assert.Equal(2000 - 400, data.GetCoin);
        }

        [Fact]
        public void HotelManager_refuses_a_build_without_coins_or_power_or_twice_a_hire_without_coins_or_a_post_and_a_fire_with_no_staff()
        {
            using var game = TestGame.Start(run: true);
            var data = HotelData.Data;
            var hotel = HotelManager.instance;
            var massage = MakeRoom<RoomMassage>(11001);
            var gallery = MakeRoom<RoomMuseum>(10001);
            var spring = MakeRoom<RoomSpring>(7001);

            data.SetMoney(14999);
            Assert.False(hotel.BuildNewRoom(massage));
            data.SetMoney(40000);
            Assert.True(hotel.BuildNewRoom(massage));
            Assert.False(hotel.BuildNewRoom(massage));
            Assert.False(hotel.BuildNewRoom(gallery)); // 5 more power than the supply has left
            Assert.Equal(25000, data.GetCoin);
            Assert.False(gallery.roomData.unlocked);

            data.SetMoney(399);
            Assert.False(hotel.HireEmployeeToRoom(spring, null));
            data.SetMoney(1000);
            Assert.True(hotel.HireEmployeeToRoom(spring, null));
            Assert.False(hotel.HireEmployeeToRoom(spring, null)); // both posts of the spring are filled
            Assert.Equal(600, data.GetCoin);

            Assert.True(hotel.FireEmployeeFromRoom(spring, null));
            Assert.True(hotel.FireEmployeeFromRoom(spring, null));
            Assert.False(hotel.FireEmployeeFromRoom(spring, null));
            Assert.Equal(0, spring.roomData.EmployeeCount);
        }

        [Fact]
        public void Job34_the_stats_page_shows_the_days_accounts_and_the_timeline_the_clock_and_the_open_rooms()
        {
            using var game = TestGame.Start(run: true);
            var data = HotelData.Data;
            MakeRoom<RoomParking>(4001); // the parking lot counts its slots for the parking income

            // UIMain.OnClickStats opens the screen on its stats tab, whose toggle shows the page.
            var ui = OpenHotelScreen(game, u => u.OpenAsStats());
            ui.OpenStatsPage(true);
            var stats = ui.GetComponentInChildren<UIHotelManageStats>(true);
            var wages = data.GetTotalSalary();
            Assert.True(wages > 0);
            Assert.Equal(UITool.ToCurrencyString(wages), stats.salaryCost.text);
            Assert.Equal(UITool.ToCurrencyString(-wages), stats.dailyAccounts.text); // no guests, no ad yet
            Assert.Equal("0/3", stats.guestRoomFullRate.text);

            // The main screen's timeline, 400 wide at 80 an hour, at 16:10: the lobby, the restaurant
            // in its third window (17:00-21:00) and the spring, not the laundry, which is not built.
            data.SetMoney(3000);
            Assert.True(HotelManager.instance.BuildNewRoom(MakeRoom<RoomDining>(2001)));
            HotelManager.instance.SetActive(false); // no guests while the clock runs
            Player.FrameStep = 1; // 120 game seconds a frame
            game.Frames((16 * 3600 + 10 * 60 - TimeSystem.seconds) / 120);
            UIListItemRectTransformPool Pool(UITimeline t, string name) => (UIListItemRectTransformPool)typeof(UITimeline).GetField(name, Private).GetValue(t);
            var timeline = Prefabs.SceneObject<UITimeline>(null, t =>
            {
                ((RectTransform)t.transform).sizeDelta = new Vector2(400, 150);
                var line = Pool(t, "roomLinePool").prefab;
                var head = Prefabs.Child(line, "Head").transform;
                Prefabs.Child(head, "Icon", typeof(Image));
                Prefabs.Child(head, "Title", typeof(Text));
                Prefabs.Child(line, "Line", typeof(Image));
                Pool(t, "timeMarkPool").prefab.gameObject.AddComponent<Text>();
            });
            timeline.gameObject.SetActive(true);
            Assert.Equal(TimeSystem.timeId.ToHM24String(), timeline.timeText.text);
            ((Button)typeof(UITimeline).GetField("openButton", Private).GetValue(timeline)).onClick.Invoke();
            var bars = Pool(timeline, "roomLinePool").pool.Pool;
            Assert.Equal(new[] { "Lobby", "Restaurant", "Hot Spring" }, bars.Select(b => b.Find("Head/Title").GetComponent<Text>().text));
        }
    }
}
