using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BehaviorDesigner.Runtime;
using Config;
using Core;
using GameCode.AI;
using GameCode.Data;
using GameCode.UI;
using UnityEngine;

namespace GameCode
{
    /// <summary>
    /// The running hotel: ticks the behaviour trees, brings in guests by the hotel's traffic, keeps
    /// the guest groups on the map, and carries out the player's hotel actions (build, hire, fire,
    /// ads) through the hotel data.
    /// </summary>
    public class HotelManager : Singleton<HotelManager>, IGameLooper
    {
        /// <summary>
        /// ConfigHotel.guestArriveWeight values: any other value walks in.
        /// </summary>
        private const int ArriveByCar = 1;

        private readonly Dictionary<int, GuestGroup> _groups = new Dictionary<int, GuestGroup>(64);

        /// <summary>
        /// Guest and car spawns still loading; HotelStart waits for them.
        /// </summary>
        private readonly List<Task> _spawnTasks = new List<Task>(64);

        private DeltaTimeCd _guestSpawnCd;

        private bool _active;

        public HotelState HotelState { get; } = new HotelState();

        #region Start

        /// <summary>
        /// Game.LoadingMapData: one group per saved group, before the rooms spawn their guests and
        /// cars.
        /// </summary>
        public void CreateGuestGroups()
        {
            _groups.Clear();
            foreach (var data in HotelData.Guest.groups)
            {
                AddGroup(data);
            }
        }

        /// <summary>
        /// The map is built: starts the rooms' work schedules and the hotel's systems (quests,
        /// achievements, day and night, activities, the sponsor, the placed toys, missed orders),
        /// and waits until the saved guests and cars are on the map.
        /// </summary>
        public async Task HotelStart()
        {
            _guestSpawnCd = new DeltaTimeCd(HotelData.Data.Config.guestSpawnCd);
            ClassSingleton<SchedulerManager>.instance.StartSchedulers();
            ClassSingleton<QuestSystem>.instance.StartSystem();
            ClassSingleton<AchievementSystem>.instance.StartSystem();
            Singleton<NightSystem>.instance.StartSystem();
            ClassSingleton<ActivityManager>.instance.OnStart();
            Singleton<SponsorManager>.instance.Init();
            ClassSingleton<ToySystem>.instance.Build();
            ClassSingleton<PurchasingManager>.instance.Start();
            try
            {
                await Task.WhenAll(_spawnTasks.ToArray());
            }
            catch (Exception e)
            {
                e.Error("HotelStart");
            }
        }

        /// <summary>
        /// The hotel runs: the guides that are due start, and the earnings made while away are
        /// shown.
        /// </summary>
        public void OnHotelStartComplete()
        {
            _active = true;
            GuideSystem.CheckStart();
            if (HotelData.Data.HasOfflineResult())
            {
                UIController<UIOffline>.OpenUI();
            }
        }

        /// <summary>
        /// Game.DestroyHotel: the hotel stops and lets go of its groups.
        /// </summary>
        public void End()
        {
            _active = false;
            _groups.Clear();
            _spawnTasks.Clear();
            UIMoneyPop.Clear();
        }

        /// <summary>
        /// Off, no guests arrive; the trees keep ticking, as the guides run on them.
        /// </summary>
        public void SetActive(bool active)
        {
            _active = active;
        }

        #endregion

        #region Looper

        public bool IsUpdate => true;
        public bool IsFixedUpdate => false;
        public bool IsLateUpdate => false;

        public void OnUpdate(float deltaTime)
        {
            // Game.InitSystems sets the behaviour trees to manual update.
            BehaviorManager.instance.Tick();
            PlayerData.Data.Update(deltaTime);
            ClassSingleton<ActivityManager>.instance.UpdateActivity(deltaTime);
            if (!_active) return;
            Singleton<SponsorManager>.instance.OnUpdate();
            UpdateGuestSpawn();
        }

        public void OnFixedUpdate(float deltaTime)
        {
        }

        public void OnLateUpdate(float deltaTime)
        {
        }

        #endregion

        #region Money

        /// <summary>
        /// Hotel income at an agent: the double-time bonus applies, and the amount earned pops up
        /// at the agent.
        /// </summary>
        public void AddMoneyWithPop(float gain, GameObject target, bool save = true)
        {
            var data = HotelData.Data;
            data.lastMoneySource = (int)MoneyType.NormalOut;
            var earn = data.AddMoney(gain, save);
            data.lastMoneySource = 0;
            UIMoneyPop.Pop((float)earn, target.transform.position);
        }

        #endregion

        #region Guest

        public GuestGroup FindGroup(int id)
        {
            _groups.TryGetValue(id, out var group);
            return group;
        }

        private GuestGroup AddGroup(GuestGroupData data)
        {
            var group = new GuestGroup(data);
            _groups[data.id] = group;
            return group;
        }

        public bool CheckIn(GuestGroup group)
        {
            return HotelData.Guest.CheckIn(group.data);
        }

        public bool CheckOut(GuestGroup group)
        {
            return HotelData.Guest.CheckOut(group.data);
        }

        /// <summary>
        /// A new group of count walkers at pos; walk2CheckIn sends them to the lobby.
        /// </summary>
        public async Task<GuestGroup> SpawnWalkers(int count, bool walk2CheckIn, Vector2 pos)
        {
            var group = AddGroup(HotelData.Guest.SpawnGuest(count));
            await SpawnMembers(group, _ => pos);
            if (walk2CheckIn)
                StartWalk2CheckIn(group);
            return group;
        }

        /// <summary>
        /// A new group of one guest of the given guest config id; the caller leads it.
        /// </summary>
        public async Task<GuestGroup> SpawnWalker(int guestId, Vector2 pos)
        {
            var group = AddGroup(HotelData.Guest.SpawnGuestOfId(guestId));
            await SpawnMembers(group, _ => pos);
            return group;
        }

        /// <summary>
        /// The car is parked: its guests step out at the doors and go to check in.
        /// </summary>
        public async Task SpawnGuestsInCar(GuestGroup group)
        {
            var car = group.car;
            await SpawnMembers(group, car.DoorPos);
            StartWalk2CheckIn(group);
        }

        public Task<GuestController> SpawnGuest(GuestData data, Vector2 pos)
        {
            return TrackSpawn(CreateGuest(data, pos));
        }

        /// <summary>
        /// Null when the car's prefab does not load.
        /// </summary>
        public Task<CarController> SpawnCar(CarData carData, Vector2 pos)
        {
            return TrackSpawn(CreateCar(carData, pos));
        }

        private Task<T> TrackSpawn<T>(Task<T> task)
        {
            _spawnTasks.RemoveAll(t => t.IsCompleted);
            _spawnTasks.Add(task);
            return task;
        }

        private Task SpawnMembers(GuestGroup group, Func<int, Vector2> pos)
        {
            var guests = group.data.Guests;
            var tasks = new Task[guests.Count];
            for (var i = 0; i < guests.Count; i++)
            {
                tasks[i] = SpawnGuest(guests[i], pos(i));
            }

            return Task.WhenAll(tasks);
        }

        private static void StartWalk2CheckIn(GuestGroup group)
        {
            foreach (var guest in group.Members)
            {
                guest.StartWalk2CheckIn();
            }
        }

        private async Task<GuestController> CreateGuest(GuestData data, Vector2 pos)
        {
            var assets = ClassSingleton<AssetManager>.instance;
            var config = data.Config;
            // The root and both models load together; the models go onto the root once all are
            // there.
            var root = assets.InstantiateAsyncSafe(AssetHelper.GuestRootPrefab(), pos);
            var model1 = assets.InstantiateAsyncSafe(AssetHelper.GuestModel1Prefab(config.model1));
            var model2 = assets.InstantiateAsyncSafe(AssetHelper.GuestModel2Prefab(config.model2));
            var guest = (await root.Task).GetComponent<GuestController>();
            guest.GuestData = data;
            FindGroup(data.groupId).Add(guest);
            guest.AssembleModels(await model1.Task, await model2.Task);
            await guest.OnPostCreate();
            return guest;
        }

        private async Task<CarController> CreateCar(CarData carData, Vector2 pos)
        {
            var go = await ClassSingleton<AssetManager>.instance
                .InstantiateAsyncSafe(AssetHelper.CarModelPrefab(carData.Config.model), pos).Task;
            if (go == null) return null;
            var car = go.GetComponent<CarController>();
            car.CarData = carData;
            FindGroup(carData.GroupData.id).car = car;
            return car;
        }

        /// <summary>
        /// A guest that left the map on foot. Its group goes once no guest is left in it.
        /// </summary>
        public void DestroyGuest(GuestController guest)
        {
            var group = FindGroup(guest.GuestData.groupId);
            HotelData.Guest.DestroyGuest(guest.GuestData, true);
            if (group != null)
            {
                group.Remove(guest);
                if (group.data.Empty)
                    _groups.Remove(group.Id);
            }

            guest.Destroy();
        }

        /// <summary>
        /// A group that left the map: its guests, its car and its data go. False for an unknown
        /// group.
        /// </summary>
        public bool DestroyGroup(int groupId)
        {
            var group = FindGroup(groupId);
            if (group == null) return false;
            _groups.Remove(groupId);
            group.Destroy();
            HotelData.Guest.DestroyGroup(group.data, true);
            return true;
        }

        /// <summary>
        /// Night sponsor state: true when there are checked-in guests and all of them sleep.
        /// </summary>
        public void UpdateGuestSleep()
        {
            var any = false;
            var all = true;
            foreach (var group in _groups.Values)
            {
                if (!group.IsCheckedIn) continue;
                foreach (var guest in group.Members)
                {
                    any = true;
                    all &= guest.IsSleeping;
                }
            }

            HotelState.IsAllGuestsSlept.Value = any && all;
        }

        /// <summary>
        /// Moves the game clock on to today's get-up time, running the timed events on the way.
        /// </summary>
        public void SkipNight()
        {
            var timeSystem = ClassSingleton<TimeSystem>.instance;
            var now = timeSystem.Now;
            var getUp = new TimeSpan(now.Days, 0, 0, 0) + Tools.ToTimeSpan(ConfigGame.Config.getUpTime);
            if (getUp > now)
                timeSystem.JumpTime(getUp);
        }

        #endregion

        #region Traffic

        /// <summary>
        /// The spawn timer runs in game time, faster or slower by the hotel's guest traffic; when
        /// it is due and the hotel is open, one group arrives.
        /// </summary>
        private void UpdateGuestSpawn()
        {
            if (!ClassSingleton<TimeSystem>.instance.Active) return;
            if (!_guestSpawnCd.Update(TimeSystem.deltaTime * HotelData.Data.guestTraffic)) return;
            if (!HotelData.Data.IsOpening()) return;
            SpawnArrivingGuests();
        }

        private void SpawnArrivingGuests()
        {
            var config = HotelData.Data.Config;
            var size = config.GetSize().value;
            if (size <= 0) return;
            // The cap counts every guest of the hotel, checked in or still arriving.
            if (HotelData.Guest.Guests.Count() + size > config.maxGuestCount) return;
            try
            {
                if (config.GetArrive().value == ArriveByCar)
                    DriveGuests(Singleton<RoadManager>.instance.FindRoad(false, true), size);
                else
                    SpawnWalkers(size, true, MapHelper.instance.RandomWalkSpawnPoint().Random().position);
            }
            catch (Exception e)
            {
                e.Error("SpawnArrivingGuests");
            }
        }

        /// <summary>
        /// A car with count guests starts at the road's start and drives to the parking lot.
        /// </summary>
        private async Task DriveGuests(RoadManager.Road road, int count)
        {
            var start = road.StartPos;
            var carData = HotelData.Guest.SpawnCarDrivingGuests(count);
            var group = AddGroup(carData.GroupData);
            var car = await SpawnCar(carData, start);
            if (car == null)
            {
                DestroyGroup(group.Id);
                return;
            }

            road.InsertRunnerByPathLeft(car.gameObject, road.Length);
            car.DriveAndPark();
        }

        #endregion

        #region Actions

        /// <summary>
        /// Unlocks the room if coin and power allow; false otherwise (the data shows why).
        /// </summary>
        public bool BuildNewRoom(Room room)
        {
            var data = HotelData.Data;
            if (!data.CanBuildRoom(room.roomData))
                return false;
            MsgHelper.Send(Msg.RoomUnlock, msg =>
            {
                data.BuildNewRoom(room.roomId);
                room.OnBuildNewRoom();
            });
            return true;
        }

        /// <summary>
        /// Hires the room's next employee; the new worker comes to work through the room's hire
        /// schedule.
        /// </summary>
        public bool HireEmployeeToRoom(Room room, Action<MsgData> complete)
        {
            try
            {
                var data = HotelData.Data;
                if (data.TryHireEmployee(room.roomData, out var config))
                {
                    MsgHelper.Send(Msg.HireEmployee, msg =>
                    {
                        var employee = new EmployeeData
                        {
                            id = config.id,
                            roomId = room.roomId,
                            Config = config
                        };
                        data.HireNewEmployee(room.roomData, employee);
                        room.GetComponent<RoomScheduler>().HireRoomWorker(employee);
                        complete?.Invoke(msg);
                    });
                    return true;
                }

                return false;
            }
            catch (HException e)
            {
                e.Warning("雇佣员工");
                UITool.ShowToastException(e);
                return false;
            }
        }

        /// <summary>
        /// Fires the room's last employee; a worker on the map goes home through the room's fire
        /// schedule.
        /// </summary>
        public bool FireEmployeeFromRoom(Room room, Action<MsgData> complete)
        {
            try
            {
                if (HotelData.Data.TryFireEmployee(room.roomData, out var employee))
                {
                    MsgHelper.Send(Msg.FireEmployee, msg =>
                    {
                        room.roomData.RemoveEmployee(employee.id);
                        var worker = room.FindWorkerOfId(employee.id);
                        if (worker != null)
                            room.GetComponent<RoomScheduler>().FireRoomWorker(worker);
                        complete?.Invoke(msg);
                    });
                    return true;
                }

                return false;
            }
            catch (HException e)
            {
                e.Warning("解雇员工");
                UITool.ShowToastException(e);
                return false;
            }
        }

        public bool StartAd(int adId, Action<MsgData> complete)
        {
            try
            {
                var data = HotelData.Data;
                if (data.TryStartAd(adId, out var config))
                {
                    MsgHelper.Send(Msg.StartAd, msg =>
                    {
                        data.StartAd(config);
                        complete?.Invoke(msg);
                    });
                    return true;
                }

                return false;
            }
            catch (HException e)
            {
                e.Warning("开始广告");
                UITool.ShowToastException(e);
                return false;
            }
        }

        public bool StopAd(int adId, Action<MsgData> complete)
        {
            try
            {
                var data = HotelData.Data;
                if (data.TryStopAd(adId, out var config))
                {
                    MsgHelper.Send(Msg.StopAd, msg =>
                    {
                        data.StopAd(config);
                        complete?.Invoke(msg);
                    });
                    return true;
                }

                return false;
            }
            catch (HException e)
            {
                e.Warning("停止广告");
                UITool.ShowToastException(e);
                return false;
            }
        }

        /// <summary>
        /// The operator guide gives the player the operator whose unlock type is Tutorial.
        /// </summary>
        public void AddTutorialOperator()
        {
            foreach (var config in ConfigOperator.FindAll())
            {
                if (config.unlockType == OperatorUnlockType.Tutorial)
                {
                    PlayerData.Data.AddNewOperator(config.id);
                    return;
                }
            }
        }

        #endregion
    }
}
