using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Config;
using Core;
using GameCode;
using GameCode.AI;
using GameCode.AI.Tasks;
using GameCode.Data;
using GameCode.UI;
using Pathfinding;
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
    /// Game.LoadingBuildMap builds them. Where guests come and act (jobs 7, 9, 16), the test gives the scene, the guests'
    /// and workers' prefabs and the behaviour trees as the engine assets hold them (StartHotel); elsewhere guests
    /// arrive as data (their models are art not in the repository).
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

        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Hotel 1001 started at 16:00 (the spring opens) with its scene as BuildMap builds it (see BuildHotel) and the
        /// prefabs' parts and behaviour trees that guests and workers load (see GuestAssets).
        /// </summary>
        private static TestGame StartHotel() => TestGame.Start(run: true, built: () =>
        {
            Clock.SetTime(new TimeSpan(0, 16, 0, 0));
            GuestAssets();
            BuildHotel();
        });

        /// <summary>
        /// Hotel 1001's scene: guest rooms 1001 and 1002, the lobby 3001 and the spring 7001 with their items, places
        /// and work slots, the parking lot 4001 and the laundry 6001 (locked); the map's spawn points and road, the
        /// guests' route of rooms and the camera. Built and started as Game.LoadingBuildMap does.
        /// </summary>
        private static void BuildHotel()
        {
            Prefabs.Camera();
            var map = new GameObject("Map").AddComponent<MapHelper>();
            map.walkSpawnPoints = new[] { Spawn(-2, 0) };
            map.workerSpawnPoints = new SpawnPointArray { array = new[] { Spawn(-2, 1) } };
            new GameObject("Roads").AddComponent<RoadManager>().roads = new[] { new RoadManager.Road() };
            new GameObject("SchedulerGuest").AddComponent<SchedulerGuest>().outRooms = new List<GuestOutRoom>
            {
                new GuestOutRoom { roomType = RoomType.SpringRoom }, new GuestOutRoom { roomType = RoomType.GuestRoom }
            };
            SceneRoom<RoomGuest>(1001, 1);
            SceneRoom<RoomGuest>(1002, 2);
            SceneRoom<RoomHall>(3001, 0);
            SceneRoom<RoomParking>(4001, 3, parking => parking.slots = new[] { 1, 2, 3 }.Select(i => new ParkingSlot { locateId = i }).ToArray());
            SceneRoom<RoomClean>(6001, 4);
            SceneRoom<RoomSpring>(7001, 5, spring => UnityEngine.Object.Instantiate(Prefabs.Placeholder<SpringPool>(), spring.transform)
                .GetComponent<SpringPool>().seats = new List<SpringPoolSeat> { new SpringPoolSeat { index = 0 } });
            RoomManager.instance.InitAndBuild();
            RoomManager.instance.OnInitialized();
        }

        private static SpawnPoint Spawn(float x, float y) => new SpawnPoint { place = new[] { new PosDir { position = new Vector2(x, y) } } };

        /// <summary>
        /// A room of the scene at (x, 0): its centre and entrance there, a RoomItem at each of its items' places (the
        /// item's art a blank with one seat), a work slot per preset employee, its sign and the area that takes the taps on it.
        /// </summary>
        private static void SceneRoom<T>(int id, float x, Action<T> setup = null) where T : Room
        {
            var at = new PosDir { position = new Vector2(x, 0) };
            var data = HotelData.Data.FindRoomData(id);
            var room = Prefabs.SceneObject<T>(null, r =>
            {
                r.roomId = id;
                r.places = new[] { new PlaceInfo { type = RoomPlaceType.Center, place = at }, new PlaceInfo { type = RoomPlaceType.Enter, place = at } };
                r.workSlots = data.employees.Select((_, i) => new WorkSlot { index = i, place = at }).ToArray();
            });
            foreach (var item in data.items)
            {
                Prefabs.SceneObject<RoomItem>(room.transform, i => i.locateId = item.locateId).gameObject.SetActive(true);
                var art = Player.CreatePrefab(item.Config.path, typeof(RoomItemPreset));
                art.GetComponent<RoomItemPreset>().seats = new List<Seat> { new Seat { index = 0 } };
                Prefabs.Serve(AssetHelper.RoomItemPrefab(item.Config.path, item.level), art);
            }
            UnityEngine.Object.Instantiate(Prefabs.Placeholder<RoomMonitor>(), room.transform);
            Prefabs.Child(room, "area_selector", typeof(BoxCollider2D), typeof(PointerClick));
            setup?.Invoke(room);
            room.gameObject.SetActive(true);
        }

        /// <summary>
        /// What the guest and worker code loads that is art or engine assets: the guest's root prefab (its tree, path
        /// seeker and animator) and models, its head-up display (the "Preload" label's AgentHUD), the workers' prefabs
        /// (their work state), the lobby's check-in bubble, and the behaviour trees (the "Behaviour" label), built from
        /// the project's tasks.
        /// </summary>
        private static void GuestAssets()
        {
            var guest = Prefabs.Parts(Prefabs.Placeholder(nameof(GuestController)), typeof(BehaviorTree), typeof(Seeker), typeof(AgentAnimator3D));
            var animator = guest.GetComponent<AgentAnimator3D>();
            animator.actRoot = Prefabs.Child(animator, "act").transform;
            typeof(AgentAnimator3D).GetField("dirAnimator", Private).SetValue(animator, Prefabs.Child(animator, "dir", typeof(Animator)).GetComponent<Animator>());
            Prefabs.Serve(AssetHelper.GuestRootPrefab(), guest);
            var body = Player.CreatePrefab("Body", typeof(Animator), typeof(IsoSpriteSorting));
            Prefabs.Child(Prefabs.Child(body.transform, "Bip001").transform, "Bip001 Prop1");
            var head = Player.CreatePrefab("Head", typeof(Animator));
            Prefabs.Child(head.transform, "泡汤状态裸体");
            Prefabs.Child(head.transform, "睡衣状态");
            foreach (var model in ConfigGuest.FindAll())
            {
                Prefabs.Serve(AssetHelper.GuestModel1Prefab(model.model1), body);
                Prefabs.Serve(AssetHelper.GuestModel2Prefab(model.model2), head);
            }

            var clip = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { length = 1 } } };
            void Animated(AngryBubble bubble) // hidden until shown, with its animation
            {
                Prefabs.Child(bubble, "Anim", typeof(Animator)).GetComponent<Animator>().runtimeAnimatorController = clip;
                bubble.gameObject.SetActive(false);
            }
            var hud = Prefabs.Parts(Prefabs.Placeholder(nameof(AgentStatusHUD)), typeof(Canvas)).GetComponent<AgentStatusHUD>();
            hud.actionRunner.transform.SetParent(Prefabs.Child(hud, "Runner").transform);
            Animated(hud.angryBubble);
            Animated(hud.angryBubbleBig);
            var checkIn = Prefabs.Placeholder<AngryBubble>();
            Animated(checkIn);
            Prefabs.Serve("Prefab/UI/room_check", checkIn.gameObject);
            var harvester = UnityEngine.Object.Instantiate(Prefabs.Placeholder<Harvester>(), hud.transform);
            harvester.animator.runtimeAnimatorController = clip;
            harvester.gameObject.SetActive(false);
            Preloaded(nameof(GameObject), "AgentHUD", hud.gameObject);

            foreach (var path in new[] { "Receptionist_01", "SpringWaiter_01" })
            {
                var worker = Prefabs.Parts(Prefabs.Placeholder(nameof(WaiterController)), typeof(AgentAnimator));
                typeof(StateController).GetField("states", Private).SetValue(worker.GetComponent<WaiterController>(), new[]
                {
                    new StateInfo { data = new[] { new GameCode.AI.StateData { stateId = (int)ActionType.Work, stateName = "Work", layer = 1 } } }
                });
                Prefabs.Serve(AssetHelper.WorkerModelPrefab(path), worker);
            }
            Trees();
        }

        /// <summary>Puts an asset where the start's label preload puts it (the stand-in loads no label), in place of an earlier test's.</summary>
        private static void Preloaded(string package, string name, UnityEngine.Object asset)
        {
            var assets = ClassSingleton<AssetManager>.instance;
            var entry = typeof(AssetManager).GetMethod("GetAssetEntry", Private).Invoke(assets, new object[] { package, name });
            if (entry != null) entry.GetType().GetField("asset").SetValue(entry, asset);
            else typeof(AssetManager).GetMethod("AddToAssetPackage", Private, null, new[] { typeof(string), typeof(UnityEngine.Object), typeof(string), typeof(int) }, null)
                .Invoke(assets, new object[] { package, asset, name, 0 });
        }

        /// <summary>
        /// The behaviour trees that the guest and worker code loads by name, with the tasks it looks up by type or
        /// name and the variables it sets.
        /// </summary>
        private static void Trees()
        {
            var guest = Var<SharedGameObject>("guest");
            var room = Var<SharedRoom>("room");
            var pos = Var<SharedVector2>("pos");
            var dir = Var<SharedVector2>("dir");
            var order = Var<SharedOrder>("order");
            var item = Var<SharedRoomItem>("Item");
            var time = Var<SharedFloat>("ActionTime");
            MoveTowards Move(SharedGameObject who, SharedVector2 to = null) => new MoveTowards { target = who, endPos = to, endDir = dir, forceSuccess = false };
            Tree("QueueAndOrder", Sel(
                Seq(new IsRoomOpen { room = room },
                    Sel(Seq(new FindRoomPlace { room = room, pos = pos, dir = dir }, Move(guest, pos)), Named("OnWaitFail", new Invoke())),
                    new MakeRoomOrder { guest = guest, room = room, order = order, group = Var<SharedBool>("group") },
                    Sel(Seq(new WaitOrder { order = order }, Named("OnOrderSuccess", new InvokeEndOfFrame())), Named("OnOrderFail", new Invoke1 { sharedVariable = order }))),
                Named("OnRoomClose", new InvokeEndOfFrame())));
            Tree("GoGuestRoom", Seq(Move(guest), new EnterRoom { room = room, target = guest }, new InvokeEndOfFrame()));
            var actor = Var<SharedGameObject>("actor");
            Tree("Idle", Seq(Move(actor), new ActionProgress { actor = actor, timeLength = 300 }, Named("OnActionEnd", new Invoke())));
            Tree("GotoSleep", Seq(Named("FindItem", new UseRoomItem { room = room, guest = guest, roomItem = item, enterPos = pos, seatPos = pos }), Move(guest, pos),
                Named("Posing", new AnimatorPlay { target = guest }), new ActionProgress { actor = guest, timeLength = 60 }, new WaitForTheSun(),
                Named("OnItemPoseEnd", new Invoke()), new LeaveRoomItem { room = room, guest = guest, item = item }, Named("OnSleepEnd", new Invoke())));
            Tree("GotoSpring", Seq(Named("FindItem", new UseSpringPool { room = room, guest = guest, enterPos = pos, seatPos = pos }), Move(guest, pos),
                Named("Posing", new AnimatorPlay { target = guest }), new ActionProgress { actor = guest, timeLength = time },
                Named("OnItemPoseEnd", new Invoke()), new LeaveSpringPool { guest = guest }, new SendEventEndOfFrame { eventName = "NextOutRoomAction" }));
            Tree("PackAndLeave", Seq(Move(guest), new LeaveRoom { room = room, target = guest }, Named("OnPackDone", new Invoke())));
            Tree("WalkLeave", Seq(Move(guest), new DestroyGuest { guest = guest }));
            var worker = Var<SharedGameObject>("worker");
            Tree("Working", Seq(new Spawn { target = worker }, new SetPosDir { targetGameObject = worker }, new AnimatorPlay { target = worker },
                new SetWorkStatus { worker = worker, actionType = ActionType.Work }, new ActionProgress { actor = worker, timeLength = -1 }));
        }

        private static T Var<T>(string name) where T : SharedVariable, new() => new T { Name = name, IsShared = true };

        private static T Named<T>(string name, T task) where T : Task
        {
            task.FriendlyName = name;
            return task;
        }

        private static Sequence Seq(params Task[] tasks) => new Sequence { children = tasks.ToList() };

        private static Selector Sel(params Task[] tasks) => new Selector { children = tasks.ToList() };

        /// <summary>A tree asset: the root task and the shared variables its tasks hold.</summary>
        private static void Tree(string name, Task root)
        {
            var tree = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
            tree.name = name;
            tree.RootTask = root;
            foreach (var variable in Variables(root).Where(v => v.IsShared))
                if (tree.GetVariable(variable.Name) == null) tree.SetVariable(variable.Name, variable);
            Preloaded(nameof(ExternalBehaviorTree), name, tree);
        }

        private static IEnumerable<SharedVariable> Variables(Task task)
        {
            var own = task.GetType().GetFields().Select(f => f.GetValue(task)).OfType<SharedVariable>();
            return task is ParentTask parent ? own.Concat(parent.children.SelectMany(Variables)) : own;
        }

        /// <summary>
        /// Runs the hotel until a guest that the spawn timer brought has checked in at the lobby and acts in its room: it
        /// idles there (hotel 1001's guest rooms have only a bed, for the night).
        /// </summary>
        private static GuestController GuestInRoom()
        {
            GuestController guest = null;
            Player.FrameStep = 0.1f; // 12 game seconds a frame
            Assert.True(Player.RunUntil(() => (guest = UnityEngine.Object.FindObjectsOfType<GuestController>()
                .FirstOrDefault(g => g.CheckedIn && g.behaviour.BehaviorName == "Idle")) != null, 3000));
            return guest;
        }

        /// <summary>A group of walkers arrives; the spawn of its guests' models fails later (no art), the group stays.</summary>
        private static GuestGroup Arrive(int size)
        {
            _ = HotelManager.instance.SpawnWalkers(size, false, Vector2.zero);
            return HotelManager.instance.FindGroup(HotelData.Guest.groups.Last().id);
        }

        [Fact]
        public void Job07_a_group_comes_on_the_spawn_timer_checks_in_acts_in_its_room_and_pays_when_it_checks_out()
        {
            using var game = StartHotel();
            var guest = GuestInRoom();
            var room = ((RoomGuest)guest.Group.Room).GuestRoomData;
            Assert.Same(guest.Group.data, room.GuestGroup);
            var coin = Coin;
            Clock.SetTime(new TimeSpan(1, 11, 0, 1)); // the next day, past check-out time (ConfigGame)
            Assert.True(Player.RunUntil(() => !guest, 3000)); // packs, checks out at the lobby, walks off the map
            Assert.True(room.Empty);
            Assert.Equal(coin + RoomManager.instance.FindOfId(3001).GetRoomTicketMoneyGain(), Coin); // the lobby's ticket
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
        public void Job09_a_tap_on_a_checked_in_guest_now_and_then_pays_a_coin_up_to_the_daily_cap_and_its_harvester_at_the_spring_pays_when_reaped()
        {
            using var game = StartHotel();
            GuestInRoom();
            // After their time in the room guests go out along the route: the spring, where they soak.
            Harvester harvester = null;
            Assert.True(Player.RunUntil(() => (harvester = UnityEngine.Object.FindObjectsOfType<Harvester>().FirstOrDefault(h => h.GetHarvestGains > 0)) != null, 3000));
            var before = Coin;
            harvester.OnHarvestReap();
            Assert.True(Coin > before);
            bool TapPays() // a checked-in guest, then its half-second cooldown passes (guests come and go meanwhile)
            {
                var coin = Coin;
                UnityEngine.Object.FindObjectsOfType<GuestController>().FirstOrDefault(g => g.Group?.IsCheckedIn == true)?.OnPointerClick(null);
                var paid = Coin == coin + 1;
                game.Frames(6);
                return paid;
            }
            Assert.True(Enumerable.Range(0, 300).Any(_ => TapPays())); // about one tap in seventeen pays
            HotelData.Data.collectCoin = HotelData.Data.Map.maxCollectCoin; // the day's taps have paid all they may
            Assert.False(Enumerable.Range(0, 100).Any(_ => TapPays()));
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
        public void Job16_the_night_sponsor_shows_while_the_guests_sleep_and_skips_the_night_and_the_clean_sponsor_cleans_the_dirty_rooms()
        {
            using var game = StartHotel();
            SDK.AdAdapter.instance.Init(new SDK.DummyAd());
            var room = (RoomGuest)GuestInRoom().Group.Room;
            // The pop-up's prefab holds its name and its state helper.
            Prefabs.Screen<UISponsor>(typeof(UIStateHelper));
            Prefabs.Main();
            UIController<UIMain>.OpenUI();
            game.Frames(2);
            Clock.SetTime(new TimeSpan(0, 23, 58, 0)); // the guests go to bed at sleep time, 00:00
            Assert.True(Player.RunUntil(() => HotelManager.instance.HotelState.IsAllGuestsSlept.Value, 1000));
            Sponsor("btnNight");
            Assert.Equal(new TimeSpan(1, 6, 30, 0), Clock.Now);
            Assert.True(room.IsDirty); // get-up time dirties the rooms that guests slept in
            Sponsor("btnClean");
            Assert.False(room.IsDirty);
        }

        /// <summary>Taps a sponsor button of the main screen, which it shows, then the pop-up's video button.</summary>
        private static void Sponsor(string button)
        {
            var shown = UIController<UIMain>.Instance.transform.Find(button);
            Assert.True(shown.gameObject.activeSelf);
            shown.GetComponent<Button>().onClick.Invoke();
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

        [Fact]
        public void A_guest_leaves_a_finished_room_action_alone_while_it_cools_down_and_may_take_it_up_again_after()
        {
            using var game = TestGame.Start(run: true);
            var scheduler = new GameObject("SchedulerGuest").AddComponent<SchedulerGuest>();
            var tv = ConfigAction.FindAction(ActionType.WatchTv);
            var acts = new MyActions();
            acts.StartAction(ActionType.WatchTv, TimeSystem.totalTime); // as the guest's status starts and stops it
            acts.StopAction(ActionType.WatchTv);
            ActionType Next() => scheduler.FindGuestRoomActionRandom(new List<ActionType> { ActionType.WatchTv }, acts).actionId;

            Player.FrameStep = 1; // 120 game seconds a frame
            game.Frames((int)tv.timeLength / 120 + 1);
            Assert.Equal(ActionType.Idle, Next());
            game.Frames((int)tv.cd / 120);
            Assert.Equal(ActionType.WatchTv, Next());
        }
    }
}
