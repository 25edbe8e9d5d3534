/*
 * Holds the save data and runtime state of the current hotel: its rooms, coins, stars, power
 * balance, ads, offline earnings and placed toys. One instance at a time is exposed through the
 * static Data property. A new hotel goes through BrandNewStart, which creates rooms from the hotel
 * config. A loaded hotel goes through OnLoad, LoadAll and OnLoadComplete, which rebuild the rooms
 * from saved room and item files. Both paths end in OnCompleteInit, which fills the reactive power
 * and player-cost totals. Most methods after that read or change those totals, and they must exist
 * before any of these methods runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using Core;
using ES3Types;
using GameCode.UI;
using UniRx;
using UnityEngine;

namespace GameCode.Data {
    [Serializable]
    [ES3Serializable]
    [SaveData(path = SaveDataPath.Hotel)]
    public class HotelData : SaveData<HotelData> {
        /// <summary>
        /// Key of this hotel's save files and config rows. It is compared against the current hotel
        /// by IsCurrHotel, and checked by OnBeforeSave before each save.
        /// </summary>
        [ES3Serializable] public int hotelId;

        [Obsolete("Remove in next version")] [ES3Serializable]
        public float gameTime;

        [Obsolete("Remove in next version")] [ES3Serializable]
        public long realTime;

        /// <summary>
        /// Saved star level. It is written through Stars or SetStars, which also mark the data
        /// dirty.
        /// </summary>
        [ES3Serializable] public IntReactiveProperty stars;

        /// <summary>
        /// Not saved; it is recomputed by UpdateGuestTraffic from the config base traffic plus the
        /// traffic of the running ad.
        /// </summary>
        [NonSerialized] [ES3NonSerializable] public float guestTraffic;
        [ES3Serializable] public AdsData adData;

        [ES3Serializable] public ActivityData activityData;
        /// <summary>
        /// Ticks of the midnight that starts the current collect day. At zero, the first
        /// ResetCollectTime sees a date far in the past and resets the day.
        /// </summary>
        [ES3Serializable] public long collectTime;
        /// <summary>
        /// Coins collected during the day in collectTime. CollectCoin caps it at
        /// Map.maxCollectCoin.
        /// </summary>
        [ES3Serializable] public float collectCoin;

        #region CacheField

        [NonSerialized] [ES3NonSerializable]
        public ReactiveCollection<ToyPlaceData> toyPlaces = new();

        [ES3NonSerializable] readonly HotelQuest _quest;

        #endregion

        #region Guest

        readonly HotelGuestData _guest;
        /// <summary>
        /// Room groups, one per room type, looked up with the type cast to int. BuildHotelRooms
        /// fills them after a new start or a load.
        /// </summary>
        private readonly DictList<HotelRooms<RoomData>> _rooms;
        /// <summary>
        /// The guest-room group, which is also stored in _rooms. It is kept apart so that the
        /// static GuestRoom and the income sums can reach it directly.
        /// </summary>
        private HotelGuestRoom _guestRoom;
        public static HotelGuestRoom GuestRoom => Data._guestRoom;

        #endregion

        #region PowerData

        /// <summary>
        /// Both power totals stay null until RecalculatePowerStatus first runs in OnCompleteInit;
        /// IsLowPower, GetPowerData, UpdatePowerStatus and the subscriptions read them.
        /// </summary>
        [NonSerialized] [ES3NonSerializable] public IntReactiveProperty totalPowerCost;
        [NonSerialized] [ES3NonSerializable] public IntReactiveProperty totalPowerSupply;

        #endregion

        #region PlayerCost

        /// <summary>
        /// Sum of build and upgrade costs already spent, capped at totalPlayerCost. The ratio of
        /// the two sets the star level.
        /// </summary>
        [NonSerialized] [ES3NonSerializable] public  FloatReactiveProperty currPlayerCost;
        [NonSerialized] [ES3NonSerializable] public float                  totalPlayerCost;

        #endregion


        /// <summary>
        /// Opening and closing times as seconds of the day. LoadConfig converts them from the hotel
        /// config, and IsOpening compares against them.
        /// </summary>
        private float _openTime;
        private float _closeTime;
        /// <summary>
        /// Tags where money passed to AddMoney comes from. EarnMoney applies the player's
        /// multiplier only when this equals NormalOut.
        /// </summary>
        [NonSerialized] [ES3NonSerializable] public  int   lastMoneySource;

        #region Dynamic

        /// <summary>
        /// Created empty on each OnLoadComplete, filled by CalcOfflineData, then used up and set
        /// back to null by UseOfflineData.
        /// </summary>
        [NonSerialized] [ES3NonSerializable] public OfflineData offlineData;
        #endregion

        /// <summary>
        /// Walks every group in _rooms and skips null entries, whether the room is locked or not.
        /// </summary>
        public IEnumerable<RoomData> AllRooms {
            get {
                foreach (var rooms in _rooms)
                foreach (var roomData in rooms.rooms) {
                    if(roomData == null) continue;
                    yield return roomData;
                }
            }
        }

        /// <summary>
        /// When unlocked is null, every room is yielded by the first branch. The second test then
        /// compares a bool with null, which is false, so no room is yielded twice. With true or
        /// false, only rooms in that state are returned.
        /// </summary>
        public IEnumerable<RoomData> GetRooms(bool? unlocked = null) {
            foreach (var rooms in _rooms)
            foreach (var room in rooms.rooms) {
                if(room == null) continue;
                if (unlocked == null) {
                    yield return room;
                   
                } 
                
                if (room.unlocked  == unlocked) {
                    yield return room;
                }
               
            }
        }

        /// <summary>
        /// An id missing from every group gives false, the same answer as a locked room.
        /// </summary>
        public bool IsRoomUnlocked(int roomId) {
            foreach (var roomData in AllRooms) {
                if (roomData.id == roomId) {
                  return roomData.unlocked;
                }
            }

            return false;
        }

        /// <summary>
        /// Has locked room
        /// </summary>
        /// <returns></returns>
        public bool HasRoomUnBuilt() {
            foreach (var room in AllRooms) {
                if (!room.unlocked) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An unlocked room answers false right away. Otherwise the check goes on by id so that a
        /// missing config is handled in one place.
        /// </summary>
        public bool CanBuildRoom(RoomData data, bool throwException = true) {
            if (data.unlocked) {
                return false;
            }

            return CanBuildRoom(data.Id, data.Config, throwException);
        }

        /// <summary>
        /// Coins are checked before power. So when throwException is true, a player short of both
        /// sees the coin error.
        /// </summary>
        public bool CanBuildRoom(ConfigRoom.Data config, bool throwException = true) {
            if (!DataHelper.EnoughCost(PlayerItemType.Coin, config.buildPrice, throwException)) {
                return false;
            }

            if (!EnoughPower(config.power)) {
                if (throwException) {
                    throw LocalizationManager.NewException("NoMorePower");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// HException thrown by the inner checks is caught here and shown as a toast. So this
        /// overload returns false rather than throwing, even when throwException is true. Other
        /// exception types still pass through.
        /// </summary>
        public bool CanBuildRoom(int roomId, ConfigRoom.Data config = null, bool throwException = true) {
            try {
                config ??= ConfigRoom.FindOfId(roomId);
                if (config == null) {
                    if (throwException) {
                        throw LocalizationManager.NewException("ConfigError");
                    }

                    return false;
                }

                return CanBuildRoom(config, throwException);
            } catch (HException e) {
                Utility.Warning(e, "解锁房间: " + roomId);
                UITool.ShowToastException(e);
            }

            return false;
        }

        /// <summary>
        /// Does no affordability check itself, so callers run CanBuildRoom first. The room's power
        /// cost is added to the running total instead of recomputing every room. The build price is
        /// charged without saving, and the room is then saved together with its state.
        /// </summary>
        public void BuildNewRoom(int roomId) {
            var room = FindRoomData(roomId);
            if (room == null) return;

            room.unlocked = true;
            UpdatePowerStatus(room.CalcPowerCost());
            float price = room.Config.buildPrice;
            AddPlayerCost(price);
            CostMoney(price, false);
            room.SaveRoom(true, true);
            Telecaster.instance.SendT(Msg.RoomUnlock, room);
        }

        public ConfigHotel.Data Config { get; private set; }
        public ConfigMap.Data    Map    { get; private set; }

        #region Coin

        public HotelCoin Coin     => HotelCoin.Data;

        #endregion

        public bool IsActivity   => MapType == MapType.Activity;

        /// <summary>
        /// 游客相关
        /// </summary>
        public static HotelGuestData Guest => Data._guest;

        public bool IsNewActivityWeek {
            get { return IsActivity && activityData.NewWeek; }
        }

        public MapType MapType => Map.mapType;

        public static HotelQuest Quest => Data._quest;

        public static int HotelId    => Data.hotelId;

        /// <summary>
        /// True when this hotel's id is the start stage id set in the game config.
        /// </summary>
        public static bool IsFirstHotel => HotelId == ConfigGame.Config.startStageId;


        /// <summary>
        /// The one hotel instance that the static accessors use. AsMain sets it, and Dispose clears
        /// it.
        /// </summary>
        public static HotelData Data { get; private set; }

        #region COIN

        /// <summary>
        /// Reads and writes go through the HotelCoin singleton, and setting does not save. SetMoney
        /// adds the save step.
        /// </summary>
        public double GetCoin {
            get => Coin.coin;
            private set => Coin.SetCoin(value, false);
        }

        #endregion

        public int Stars {
            get => stars.Value;
            private set {
                stars.Value = value;
                IsDirty     = true;
            }
        }
        
        public void SetStars(int value, bool save = true) {
            Stars = value;
            this.SaveOrDirty(save);
        }

        /// <summary>
        /// Builds the empty containers that the rest of the class expects to be non-null. _rooms is
        /// sized for RoomType.Max groups.
        /// </summary>
        public HotelData() {
            adData  = new AdsData();
            _quest   = new HotelQuest();
            _guest  = new HotelGuestData();
            stars    = new IntReactiveProperty();
            _rooms   = new DictList<HotelRooms<RoomData>>((int)RoomType.Max);

            activityData ??= new ActivityData();
        }

        /// <summary>
        /// Used for a new hotel: the instance becomes Data and loads its config before
        /// BrandNewStart fills it.
        /// </summary>
        public HotelData(int hid) : this() {
            IsDirty = true;
            hotelId = hid;
            AsMain(this);
            LoadConfig();
        }

        public static void AsMain(HotelData hotelData) {
            Data = hotelData;
        }


        /// <summary>
        /// Guest rooms get their own sorted group, which _guestRoom also keeps. Every other type is
        /// wrapped in a plain group.
        /// </summary>
        public void BuildHotelRooms(RoomType roomType, List<RoomData> rooms) {
            if (roomType == RoomType.GuestRoom) {
                _guestRoom = new HotelGuestRoom(rooms);
                _guestRoom.Sort();
                _rooms.Add(_guestRoom);
            } else {
                _rooms.Add(new HotelRooms<RoomData>(roomType, rooms));
            }
        }


        #region Activity

        /// <summary>
        /// Out of date when the stored week differs from the week that ConfigActivity gives for the
        /// current server time. Non-activity maps always answer false.
        /// </summary>
        public bool IsActivityOutOfDate() {
            if (IsActivity) {
                var week = ConfigActivity.GetWeekOf(Game.GetServerDateTime(), hotelId);
                if (activityData.week != week) {
                    return true;
                }
            }

            return false;
        }

        #endregion
        /// <summary>
        /// The power properties are ReactiveProperty instances, which emit their current value on
        /// subscription. So onChange runs right away once for each of them. Subscribing before
        /// OnCompleteInit meets null power totals.
        /// </summary>
        public IDisposable SubscribeMoneyAndPowerChange(Action onChange) {
            return Observable.Merge(
                Coin.RCoin.AsUnitObservable(),
                totalPowerCost.AsUnitObservable(),
                totalPowerSupply.AsUnitObservable()
            ).Subscribe(d => onChange?.Invoke());
        }

        /// <summary>
        /// As above, onChange runs twice at once, once for each property's current value.
        /// </summary>
        public IDisposable SubscribePowerChange(Action onChange) {
            return Observable.Merge(
                totalPowerCost,
                totalPowerSupply
            ).Subscribe(i => onChange?.Invoke());
        }


        public static (int all, int curr) CountingStandardStars() {
            return CountingStars(ConfigMap.FindAllOf(MapType.Standard));
        }

        /// <summary>
        /// Every map adds the full MaxStarLevel to the total. Only maps with saved data add their
        /// stars to the current count. For example, three maps with a MaxStarLevel of 5, two of
        /// them played at 3 and 4 stars, give (15, 7).
        /// </summary>
        public static (int all, int curr) CountingStars(ConfigMap.Data[] maps) {
            int allStar  = 0;
            int currStar = 0;
            foreach (var d in maps) {
                allStar += ConfigMap.MaxStarLevel;
                if (HasHotelData(d.id)) {
                    currStar += GetStarOfHotel(d.id);
                }
            }

            return (allStar, currStar);
        }

        /// <summary>
        /// The current hotel counts even before its file exists. Any other hotel needs a saved
        /// HotelData file.
        /// </summary>
        public static bool HasHotelData(int hotelId) {
            if (IsCurrHotel(hotelId)) return true;
            return SaveSystem.instance.ExistFile(SavePath.ComposeHotelDataPath<HotelData>(hotelId.ToString()));
        }

        /// <summary>
        /// For another hotel, only its HotelCoin file is read. A missing file, a null coin object
        /// or any load error gives 0.
        /// </summary>
        public static double GetMoneyOfHotel(int hotelId) {
            if (IsCurrHotel(hotelId)) return Data.GetCoin;

            try {
                return SaveSystem.instance.LoadFile<HotelCoin>(SavePath.ComposeHotelDataPath<HotelCoin>(hotelId.ToString()))?.coin ?? 0;
            } catch {
                return 0;
            }
        }

        /// <summary>
        /// For a hotel other than the current one, this loads its whole HotelData file just to read
        /// its stars.
        /// </summary>
        public static int GetStarOfHotel(int hotelId) {
            var data = LoadHotelData(hotelId);
            return data?.stars.Value ?? 0;
        }

        /// <summary>
        /// Load failures are swallowed and give null, so callers treat "not saved" and "unreadable"
        /// the same.
        /// </summary>
        public static HotelData LoadHotelData(int hotelId) {
            if (IsCurrHotel(hotelId)) return Data;
            try {
                return SaveSystem.instance.LoadFile<HotelData>(SavePath.ComposeHotelDataPath<HotelData>(hotelId.ToString()));
            } catch {
                return null;
            }
        }
        private static bool IsCurrHotel(int hotelId) {
            return Data != null && hotelId == Data.hotelId;
        }


        #region InitData

        /// <summary>
        /// Seeds a new hotel with the config's starting coins and start time. Activity maps also
        /// get the current activity week, so that IsActivityOutOfDate starts out false.
        /// </summary>
        void OnNewStart() {
            var config = Config;
            var money  = config.money;
            GetCoin = money;
            
            SingleSaveData<HotelTime>.Data.SetGameTime(Tools.ToSeconds(config.startTime));

            if (IsActivity) {
                this.activityData.week = ConfigActivity.GetWeekOf(Game.GetServerDateTime(), this.hotelId);
            }
        }

        /// <summary>
        /// Ignored unless the activity config targets this hotel's map. The current coin earnings
        /// are passed to activityData.Init.
        /// </summary>
        public void SetActivity(ConfigActivity.Data config) {
            if (config.mapId != hotelId) return;

            activityData.Init(config, Coin.totalEarn);
        }

        /// <summary>
        /// Needs hotelId to be set first. Both constructors and OnLoad call it before any code that
        /// reads Config, Map or the open hours.
        /// </summary>
        void LoadConfig() {
            Map    = ConfigMap.FindOfId(hotelId);
            Config = ConfigHotel.FindOfId(hotelId);

            _openTime  = Tools.ToSeconds(Config.openTime);
            _closeTime = Tools.ToSeconds(Config.closeTime);
        }

        #endregion


        public static void Destroy() {
            Data?.Dispose();
        }

        #region Build

        /// <summary>
        /// Groups the rooms by the room type in their config and builds one group per type. Every
        /// room's Config must already be set, and LoadRoomData assigns it just before calling this.
        /// </summary>
        public void BuildHotelRooms(IList<RoomData> data) {
            foreach (var kv in data.GroupBy(rd => rd.Config.roomType,
                rd => rd, (type, room) => new {
                    type = type,
                    room = room.ToList()
                }).ToArray()) {
                BuildHotelRooms(kv.type, kv.room);
            }
        }

        /// <summary>
        /// An item whose room cannot be found is logged and skipped; the other items are still
        /// linked.
        /// </summary>
        public void LinkItemData(ItemData[] data) {
            foreach (var itemData in data) {
                var room = FindRoomData(itemData.roomId);
                if (room == null) {
                    Dbg.ErrorT(this, $"读取道具数据错误,房间未找到:{data}");
                    continue;
                }

                room.LinkItem(itemData);
            }
        }

        /// <summary>
        /// A null groups list stops before guests are linked. A null guests list still keeps the
        /// groups that were added.
        /// </summary>
        public void OnLoadGroupData(IList<GuestGroupData> groups, IList<GuestData> guests) {
            if (groups == null) return;
            foreach (var g in groups) {
                _guest.groups.Add(g);
            }

            if (guests == null) return;
            _guest.LinkGuestGroupData(guests);
        }

        /// <summary>
        /// Unlike FindRoomOfType, a missing group throws here. Callers such as GetTotalPowerSupply
        /// catch that.
        /// </summary>
        public IList<RoomData> FindRoomsOfType(RoomType roomType) {
            var d = _rooms.Find((int)roomType);
            if (d == null) throw new NullReferenceException($"type:{roomType}");
            return d.rooms;
        }

        /// <summary>
        /// Returns the first room of the group, or null when the group is missing or empty.
        /// </summary>
        public RoomData FindRoomOfType(RoomType roomType) {
            var d = _rooms.Find((int)roomType);
            if (d == null || d.rooms.Count <= 0) return null;
            return d.rooms[0];
        }

        public T FindRoomData<T>(RoomType roomType, int roomId)
            where T : RoomData
            => FindRoomData<T>((int)roomType, roomId);

        /// <summary>
        /// The hard cast throws InvalidCastException when the room found is not a T. An unknown
        /// type or id gives null.
        /// </summary>
        public T FindRoomData<T>(int roomType, int roomId)
            where T : RoomData {
            var roomDic = _rooms.Find(roomType);
            if (roomDic == null) return null;

            foreach (var room in roomDic) {
                if (room.id == roomId) {
                    return (T)room;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up the room's type from ConfigRoom, then searches only that group.
        /// </summary>
        public T FindRoomData<T>(int roomId)
            where T : RoomData {
            var define = ConfigRoom.FindOfId(roomId);
            return define != null ? FindRoomData<T>(define.roomType, roomId) : null;
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses of T are not found.
        /// </summary>
        public T FindRoomData<T>() where T : RoomData
            => (T)AllRooms.FirstOrDefault(r => r.GetType() == typeof(T));

        /// <summary>
        /// Scans every group without config lookups, so it works for ids with no ConfigRoom entry.
        /// </summary>
        public RoomData FindRoomData(int roomId) {
            foreach (var roomList in _rooms) {
                foreach (var data in roomList) {
                    if (data.id == roomId) return data;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches only unlocked rooms, returning the first employee found with that id.
        /// </summary>
        public EmployeeData FindEmployee(int id) {
            foreach (var room in GetRooms(true)) {
                var data = room.FindEmployee(id);
                if (data != null) return data;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// A half-open range: a time equal to _closeTime counts as closed.
        /// </summary>
        public bool IsOpening(float time) {
            return time >= _openTime && time < _closeTime;
        }

        public bool IsOpening() {
            return IsOpening((float)TimeSystem.seconds);
        }

        /// <summary>
        /// Rooms are made for every RoomType value, so each type gets a group in _rooms even when
        /// the config lists none for it. The totals are then computed and everything is saved
        /// before the NewHotel message goes out.
        /// </summary>
        public void BrandNewStart(int id) {
            OnNewStart();

            foreach (RoomType type in Enum.GetValues(typeof(RoomType))) {
                AddNewRooms(type);
            }

            OnCompleteInit();
            SaveAll();

            Telecaster.instance.SendT("NewHotel", this);
        }

        /// <summary>
        /// Sums the cost already spent on each room, which is the starting value for
        /// currPlayerCost.
        /// </summary>
        float CalcCurrentPlayerCost() {
            float all = 0;
            foreach (var room in AllRooms) {
                all += room.CalcRoomTotalCost();
            }

            return all;
        }

        /// <summary>
        /// Sums the full cost of every room in the hotel config; this is the cap and the five-star
        /// mark.
        /// </summary>
        float CalcTargetTotalPlayerCost() {
            float all = 0;
            foreach (var room in Config.rooms) {
                all += room.CalcRoomTotalCost();
            }

            return all;
        }

        void AddNewRooms(RoomType type) {
            var             len   = Config.rooms.Count;
            List<RoomData>  rooms = new List<RoomData>(len);
            for (int i = 0; i < len; i++) {
                var configRoom = Config.rooms[i];
                if (configRoom.roomType != type) continue;

                var r = CreateNewRoom(configRoom);
                rooms.Add(r);
            }

            BuildHotelRooms(type, rooms);
        }


        /// <summary>
        /// Creates the RoomData subclass for the configured room type and fills its id, lock state,
        /// items and employees from the preset. It then runs OnCreate.
        /// </summary>
        public static RoomData CreateNewRoom(ConfigHotel.NewRoom config) {
            var roomType = (RoomData)Activator.CreateInstance(DataHelper.GetRoomDataType(config.roomType));
            roomType.id       = config.id;
            roomType.unlocked = config.unlocked;
            roomType.items    = ConvertItemData(config);
            roomType.employees = ConvertEmployeeData(config);
            roomType.OnCreate();
            return roomType;
        }

        /// <summary>
        /// Adds preset items missing from the saved room, matched by locateId, and preset
        /// employees, matched by id. For example, presets at locations 1 and 2 with a save holding
        /// only location 1 add the item for location 2. An empty saved list is replaced by the
        /// whole preset.
        /// </summary>
        public static void RecoverRoomData(ConfigHotel.NewRoom presetRoom, RoomData data) {
            if (presetRoom.items.Count > 0) {
                if (data.items == null || data.items.Count <= 0) {
                    data.items = ConvertItemData(presetRoom);
                } else {
                    foreach (var presetRoomItem in presetRoom.items) {
                        if (data.items.Any(itemData => itemData.locateId == presetRoomItem.locateId)) continue;
                        data.items.Add(ConvertConfigItemData(presetRoomItem, presetRoom.id));
                    }
                }
            }

            if (presetRoom.employees.Length > 0) {
                if (data.employees == null || data.employees.Count <= 0) {
                    data.employees = ConvertEmployeeData(presetRoom);
                } else {
                    foreach (var presetEmp in presetRoom.employees) {
                        if (data.employees.Any(ed => ed.id == presetEmp.id)) continue;
                        data.employees.Add(ConvertConfigEmployeeData(presetEmp, presetRoom.id));
                    }
                }
            }
        }

        public static List<ItemData> ConvertItemData(ConfigHotel.NewRoom config) {
            return config.items.Select(item => ConvertConfigItemData(item, config.id)).ToList();
        }

        static List<EmployeeData> ConvertEmployeeData(ConfigHotel.NewRoom config) {
            return config.employees.Select(emp => ConvertConfigEmployeeData(emp, config.id)).ToList();
        }

        /// <summary>
        /// The item level comes from ConfigItem, not from the hotel preset.
        /// </summary>
        public static ItemData ConvertConfigItemData(ConfigHotel.NewItem item, int roomId) {
            var config = ConfigItem.FindOfId(item.id);
            var data = new ItemData {
                id       = item.id,
                level    = config.level,
                locateId = item.locateId,
                roomId   = roomId
            };
            data.OnCreate();
            return data;
        }

        static EmployeeData ConvertConfigEmployeeData(ConfigHotel.NewEmployee employee, int roomId) {
            return new EmployeeData {
                id = employee.id,
                locateId = employee.index,
                roomId = roomId
            };
        }

        #region Money

        /// <summary>
        /// 现金是否足够
        /// </summary>
        /// <param name="cost"></param>
        /// <returns></returns>
        public bool EnoughMoney(double cost) {
            var coin = GetCoin;
            return coin >= cost;
        }

        /// <summary>
        /// Positive values go to EarnMoney, and negative values to CostMoney as a positive cost.
        /// The result is the actual change. Zero changes nothing and does not save.
        /// </summary>
        public double AddMoney(double value, bool save = true) {
            if (value > 0) {
                return EarnMoney(value, save);
            }

            if (value < 0) {
                return CostMoney((0 - value), save);
            }

            return 0;
        }
        
        /// <summary>
        /// Example: when lastMoneySource is NormalOut and the player's multiplier is 2, earning 50
        /// adds 100 to coins and to the earn totals. Other sources, such as Offline, are never
        /// multiplied.
        /// </summary>
        private double EarnMoney(double earn, bool save = true) {
            if (lastMoneySource == (int)MoneyType.NormalOut) {
                var doubles = PlayerData.Data.GetDoubles;
                if (doubles > 0) earn *= doubles;
            }

            AddTotalEarn(earn);

            SetMoney(GetCoin + earn, save);
            return earn;
        }
        
        /// <summary>
        /// Activity maps also add to the activity's reactive total. Coin's own earn total is
        /// updated either way.
        /// </summary>
        public void AddTotalEarn(double earn) {
            if (IsActivity) {
                activityData.totalEarn.Value += earn;
            }

            Coin.AddEarn(earn);
        }

        /// <summary>
        /// Negative balances are clamped to zero.
        /// </summary>
        public void SetMoney(double value, bool save = true) {
            GetCoin = Math.Max(0, value);
            Coin.SaveOrDirty(save);
        }

        /// <summary>
        /// Example: with 100 coins, a cost of 150 leaves 0 and returns -100.
        /// </summary>
        public double CostMoney(double cost, bool save = true) {
            var old = GetCoin;
            SetMoney(GetCoin - cost, save);

            // Returns the real change, a negative number that can be smaller in size than cost
            // when the balance hits zero; a cost that empties the coins brings the charity.
            if (old > 0 && GetCoin <= 0 && PlayerData.Data.BrokenCharity()) return -old;
            return GetCoin - old;
        }

        #endregion

        #region Ads

        /// <summary>
        /// Starting the ad that is already running throws. Otherwise the result is whether coins
        /// cover the ad's price, and StartAd does the charge.
        /// </summary>
        public bool TryStartAd(int adId, out ConfigAd.Data config) {
            if (adData.id == adId) {
                throw LocalizationManager.NewException("DataError");
            }

            config = ConfigAd.FindOfId(adId);

            return DataHelper.EnoughCoin(config.price);
        }

        /// <summary>
        /// Charges the price and recomputes guest traffic with the new ad flow. It then saves and
        /// announces the ad.
        /// </summary>
        public void StartAd(ConfigAd.Data config) {
            adData.id     = config.id;
            adData.Config = config;
            CostMoney(config.price);
            UpdateGuestTraffic();
            this.Save();
            Telecaster.instance.SendT(Msg.StartAd, adData);
        }

        /// <summary>
        /// Stopping an ad that is not the running one throws.
        /// </summary>
        public bool TryStopAd(int adId, out ConfigAd.Data config) {
            if (adData.id != adId) {
                throw LocalizationManager.NewException("DataError");
            }

            config = ConfigAd.FindOfId(adId);
            return true;
        }

        /// <summary>
        /// Clearing the id is what GetTotalAdCost and the traffic use to see that no ad is running.
        /// </summary>
        public void StopAd(ConfigAd.Data config) {
            adData.id     = 0;
            adData.Config = null;
            UpdateGuestTraffic();
            this.Save();
        }

        #endregion


        #region Time

        /// <summary>
        /// Both arguments are seconds, turned into TimeSpans for the overload below.
        /// </summary>
        public int CalcRoomSalaryTimes(int startTime, int passTime, int closeTime) {
            var passTimeSpan  = new TimeSpan(0, 0, passTime);
            var startTimeSpan = new TimeSpan(0, 0, startTime);
            return CalcRoomSalaryTimes(startTimeSpan, passTimeSpan, closeTime);
        }

        /// <summary>
        /// Counts salary payments over a span. One is paid if the start is at or past closing time,
        /// one for each whole day passed, and one if the arrival time of day is at or past closing.
        /// Example: with closeTime converting to 18:00, a start at 20:00 and 1 day 6 hours passed
        /// give 1 + 1, and an arrival at 02:00 adds nothing, so 2.
        /// </summary>
        public int CalcRoomSalaryTimes(TimeSpan startTimeSpan, TimeSpan passTimeSpan, int closeTime) {
            TimeSpan arriveTimeSpan = passTimeSpan + startTimeSpan;
            TimeSpan endTimeSpan    = Tools.ToTimeSpan(closeTime);

            int times = 0;

            //开始时间超过下班时间,后天补一次工资
            if (new TimeSpan(startTimeSpan.Hours, startTimeSpan.Minutes, startTimeSpan.Seconds) >= endTimeSpan) {
                times++;
            }

            //加上经过的天数
            times += passTimeSpan.Days;

            if (new TimeSpan(arriveTimeSpan.Hours, arriveTimeSpan.Minutes, arriveTimeSpan.Seconds) >= endTimeSpan) {
                times++;
            }

            return times;
        }


        /// <summary>
        /// On the same day, the stay is the difference in time of day. Across days, it runs from
        /// check-in to the configured check-out time on the next day, however many days passed. For
        /// example, if check-out converts to 12:00, a 15:00 check-in gives 21 hours. A current time
        /// not after check-in gives zero.
        /// </summary>
        public TimeSpan CalcOldGuestsStayTime(TimeSpan checkInTime, TimeSpan currTime) {
            if (currTime > checkInTime) {
                if (currTime.Days == checkInTime.Days) {
                    var stay = new TimeSpan(currTime.Hours, currTime.Minutes, currTime.Seconds) -
                               new TimeSpan(checkInTime.Hours, checkInTime.Minutes, checkInTime.Seconds);
                    return stay;
                } else {
                    var cot = Tools.ToTimeSpan(ConfigGame.Config.checkOutTime);
                    var stay = new TimeSpan(1, cot.Hours, cot.Minutes, cot.Seconds) -
                               new TimeSpan(0, checkInTime.Hours, checkInTime.Minutes, checkInTime.Seconds);
                    return stay;
                }
            }

            return default;
        }

        #endregion

        #region Power

        /// <summary>
        /// Adds the supply of unlocked power rooms, truncating each to int. Any error, such as
        /// having no power-room group, is logged and gives 0.
        /// </summary>
        public int GetTotalPowerSupply() {
            try {
                var power = 0;
                foreach (var data in FindRoomsOfType(RoomType.PowerRoom)) {
                    if (!data.unlocked) continue;
                    power += (int)data.CalcPowerSupply();
                }

                return power;
            } catch (Exception e) {
                Utility.Error(e, "[计算当前电量]");
            }

            return 0;
        }

        /// <summary>
        /// Only unlocked rooms add to the cost. An error is logged and gives 0 rather than stopping
        /// the caller.
        /// </summary>
        private int GetTotalPowerCost() {
            try {
                var power = 0;
                foreach (var roomTypes in _rooms)
                foreach (var data in roomTypes) {
                    if (!data.unlocked) continue;
                    power += data.CalcPowerCost();
                }

                return power;
            } catch (Exception e) {
                Utility.Error(e, "[计算电量消耗]");
            }

            return 0;
        }

        /// <summary>
        /// Creates the property on first use and returns true. After that it returns whether the
        /// value changed, so RecalculatePowerStatus can skip the event.
        /// </summary>
        private bool UpdateTotalPowerCost() {
            var val = GetTotalPowerCost();
            if (totalPowerCost == null) {
                totalPowerCost = new IntReactiveProperty(val);
                return true;
            }

            var lastVal = totalPowerCost.Value;
            totalPowerCost.Value = val;

            return lastVal != val;
        }

        private bool UpdateTotalPowerSupply() {
            var val = GetTotalPowerSupply();
            if (totalPowerSupply == null) {
                totalPowerSupply = new IntReactiveProperty(val);
                return true;
            } else {
                var lastVal = totalPowerSupply.Value;
                totalPowerSupply.Value = val;
                return lastVal != val;
            }
        }

        /// <summary>
        /// A zero or negative demand is never low. Example: with cost 30 and supply 40, a demand of
        /// 15 gives 45, which is over 40, so power is low.
        /// </summary>
        public bool IsLowPower(int power) {
            if (power <= 0) return false;
            var p = totalPowerCost.Value + power;
            return p > totalPowerSupply.Value;
        }

        public bool EnoughPower(int power) {
            return !IsLowPower(power);
        }

        public PowerData GetPowerData() {
            return new PowerData() {
                cost   = totalPowerCost.Value,
                supply = totalPowerSupply.Value
            };
        }

        private void SendPowerChangeEvent() {
            MessageBroker.Default.Publish(GetPowerData());
        }

        public void RecalculatePowerStatus() {
            // The non-short-circuit | makes both totals update even when the first one changed.
            if (UpdateTotalPowerCost() | UpdateTotalPowerSupply()) {
                SendPowerChangeEvent();
            }
        }

        /// <summary>
        /// Adds to the cost total only, without recomputing every room. It is used when one room is
        /// built.
        /// </summary>
        private void UpdatePowerStatus(int power) {
            totalPowerCost.Value += power;
            SendPowerChangeEvent();
        }

        #endregion

        #region PlayerCost

        /// <summary>
        /// Replaces currPlayerCost with a new property, so subscribers to an earlier instance stop
        /// getting updates. It then adds the spent cost through the clamp and star logic in
        /// AddPlayerCost.
        /// </summary>
        private void RecalculatePlayerCost() {
            currPlayerCost   = new FloatReactiveProperty();
            totalPlayerCost  = CalcTargetTotalPlayerCost();
            AddPlayerCost(CalcCurrentPlayerCost());
        }

        /// <summary>
        /// Stars are set before currPlayerCost, so listeners to currPlayerCost already see the new
        /// star level.
        /// </summary>
        public void AddPlayerCost(float cost) {
            var play = Math.Min(cost + currPlayerCost.Value, totalPlayerCost);
            SetHotelStars(play, totalPlayerCost);
            currPlayerCost.Value = play;
        }

        /// <summary>
        /// Each star stands for a fifth of the target cost. Example: a target of 1000 and 450 spent
        /// give 450 / 200 = 2 stars after truncation. Stars are saved only when they change.
        /// </summary>
        void SetHotelStars(float curr, float max) {
            var per     = max / 5d;
            var newStar = (int)(curr / per);
            if (newStar != Stars) {
                SetStars(newStar);
            }
        }

        #endregion

        #region Employee

        /// <summary>
        /// A missing employee config throws. Low coins or a full room, where the employee count has
        /// reached the room's size, return false.
        /// </summary>
        public bool TryHireEmployee(RoomData roomData, out ConfigEmployee.Data config) {
            config = roomData.NewEmployeeConfig();
            if (config == null) {
                throw LocalizationManager.NewException("ConfigError");
            }

            if (!DataHelper.EnoughCoin(config.hireCost)) {
                return false;
            }


            if (roomData.EmployeeCount >= roomData.Config.size) {
                Dbg.ErrorT(this, $"雇佣人数超过上限: {roomData}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Charges the employee's hire cost and then adds them. The checks are left to
        /// TryHireEmployee.
        /// </summary>
        public void HireNewEmployee(RoomData room, EmployeeData employee) {
            CostMoney(employee.Config.hireCost);
            room.AddEmployee(employee);
            Telecaster.instance.SendT(Msg.HireEmployee, employee);
        }

        /// <summary>
        /// A room with no employees throws. Otherwise the last employee is handed back for firing.
        /// </summary>
        public bool TryFireEmployee(RoomData roomData, out EmployeeData data) {
            data = roomData.FindLastEmployee();
            if (data == null) {
                throw LocalizationManager.NewException("DataError");
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Every entry of the guest-room group is cast to GuestRoomData; only checked-in rooms add
        /// income.
        /// </summary>
        public float GetGuestRoomStatsIncome() {
            float income = 0;
            foreach (var data in _guestRoom) {
                if (((GuestRoomData)data).CheckedIn) {
                    income += data.CalcStatsIncome();
                }
            }

            return income;
        }

        /// <summary>
        /// Adds income from unlocked rooms marked as serve rooms, across all groups.
        /// </summary>
        public float GetServeRoomStatsIncome() {
            float income = 0;
            foreach (var roomTypes in _rooms)
            foreach (var room in roomTypes) {
                if (!room.IsServeRoom || !room.unlocked) continue;
                income += room.CalcStatsIncome();
            }

            return income;
        }

        public float GetParkingHourGain() {
            float income = 0;
            foreach (var data in FindRoomsOfType(RoomType.ParkingRoom)) {
                income += data.CalcServiceIncome();
            }

            return income;
        }

        /// <summary>
        /// Adds CalcSalary over every room in every group.
        /// </summary>
        public float GetTotalSalary() {
            float salary = 0;
            foreach (var types in _rooms)
            foreach (var data in types) {
                salary += data.CalcSalary();
            }

            return salary;
        }

        /// <summary>
        /// A running ad's cost is its hourly cost times 24.
        /// </summary>
        public float GetTotalAdCost() {
            if (adData.id != 0) {
                return adData.Config.hourCost * 24;
            }

            return 0;
        }


        #region GuestTraffic

        public float CalcGuestTraffic() {
            var guestTraffic = ConfigHotel.FindOfId(HotelId).guestTraffic;
            var adTraffic    = adData.GetFlow;
            return guestTraffic + adTraffic;
        }

        /// <summary>
        /// Stores the result in guestTraffic and sends a message. Ad start and stop and
        /// OnCompleteInit call this.
        /// </summary>
        public void UpdateGuestTraffic() {
            guestTraffic = CalcGuestTraffic();
            Telecaster.instance.Send(Msg.GuestTraffic, this);
        }

        #endregion

        /// <summary>
        /// Gains are scaled by a random factor from the game config, with parking's hourly gain
        /// times 24. If that comes to zero or less, the hotel's base prize is used instead.
        /// </summary>
        public float CalcSponsorPrize() {
            var income = (GetGuestRoomStatsIncome() + GetServeRoomStatsIncome() + GetParkingHourGain() * 24) *
                         ConfigGame.Config.GetSponsorPrize().Random();
            if (income <= 0) {
                income = Config.sponsorBasePrize;
            }

            return income;
        }

        /// <summary>
        /// The configured maximum is multiplied by the AddOfflineTime skill value when that skill
        /// is present.
        /// </summary>
        public float CalcMaxOfflineHour() {
            var maxHour = ConfigVariable.MaxOfflineHours();
            if (Deployer.instance.GetSkillOp(SkillType.AddOfflineTime) is { } opData) {
                maxHour *= opData.GetSkillValue(SkillType.AddOfflineTime);
            }

            return maxHour;
        }

        #region OfflineProfit

        /// <summary>
        /// The guest-room and serve-room income is added to 24 times parking's hourly gain. The sum
        /// is multiplied by the game days passed and by the rate.
        /// </summary>
        double CalcOfflineGain(double time, float rate) {
            var room  = GetGuestRoomStatsIncome();
            var serve = GetServeRoomStatsIncome();
            var parking = GetParkingHourGain() * 24;
            return (room + serve + parking) * time * rate;
        }

        double CalcOfflineCost(double time, float rate) {
            return (GetTotalSalary() + GetTotalAdCost()) * time * rate;
        }

        [ES3NonSerializable]
        public bool HasOfflineData => offlineData != null;

        /// <summary>
        /// Marks the money as Offline so EarnMoney skips the multiplier. It then resets the source,
        /// drops offlineData so it cannot be claimed twice, and saves.
        /// </summary>
        public bool UseOfflineData() {
            if (HasOfflineData) {
                lastMoneySource = (int)MoneyType.Offline;
                AddMoney(offlineData.GetProfit, false);
                lastMoneySource = 0;
                offlineData     = null;
                this.Save(false);
                return true;
            }

            return false;
        }

        public bool HasOfflineResult() => HasOfflineData && SingleSaveData<HotelTime>.Data.HasRealTime() && offlineData.HasResult();

        public void OnStart() {
            CalcOfflineData();
        }

        /// <summary>
        /// Needs offlineData, which OnLoadComplete creates, a stored real time and some real days
        /// passed. Example: 0.5 real days at a time scale of 2 are 1 game day, and offlineTime
        /// becomes 12 hours. The config value is divided by 100 to get the rate.
        /// </summary>
        public bool CalcOfflineData() {
            if (!HasOfflineData) return false;
            if (!SingleSaveData<HotelTime>.Data.HasRealTime()) return false;
            var realDays = SingleSaveData<HotelTime>.Data.RealOfflineDays();
            if (realDays <= 0) return false;

            var rate = ConfigVariable.FindOfId(ConfigVariable.OfflineGemsProfit).AsFloat(4) / 100;
            var offlineTimeScale = TimeSystem.instance.TimeScaleOriginal;
            var gameDays = realDays * offlineTimeScale;

            offlineData.offlineTime = new TimeSpan(0, 0, (int)(realDays * 3600 * 24));
            offlineData.SetOriginGain(CalcOfflineGain(gameDays, rate));
            offlineData.SetOriginCost(CalcOfflineCost(gameDays, rate));

            return true;
        }


        /// <summary>
        /// Only checks the preconditions here. The gem charge and the doubling run in the callback
        /// given to MsgHelper.Send.
        /// </summary>
        public bool TryOfflineGemsDoubleGain(int cost, int times) {
            if (!HasOfflineData) return false;
            if (!offlineData.CanDouble) return false;
            if (PlayerData.Data.EnoughGems(cost)) {
                MsgHelper.Send("OfflineGemsDouble",
                    data => {
                        PlayerData.Data.AddGems(-cost, true);
                        offlineData.DoubleGain(times);
                    });

                return true;
            }

            return false;
        }

        public bool CanOfflineCutCost() => HasOfflineData && offlineData.CanCut;
        
        public void CutOfflineCost() {
            if (HasOfflineData) {
                offlineData.CutCost();
            }
        }
        
        public void DoubleOfflineGain(float times) {
            if (HasOfflineData) {
                offlineData.DoubleGain(times);
            }
        }

        #endregion

        /// <summary>
        /// Rooms must already be built, since all three steps read them.
        /// </summary>
        private void OnCompleteInit() {
            UpdateGuestTraffic();
            RecalculatePowerStatus();
            RecalculatePlayerCost();
        }

        #region Save

        /// <summary>
        /// Keeps the original gain and cost apart from the shown totals, so doubling works from the
        /// original. Calling DoubleGain twice with 2 gives twice the original gain, not four times.
        /// </summary>
        public class OfflineData {
            public double originTotalGain;
            public double originTotalCost;

            public double totalGain;
            public double totalCost;

            bool _doubled;
            bool _cut;

            public TimeSpan offlineTime;

            public double GetProfit => totalGain - totalCost;

            public bool CanDouble => !_doubled;
            public bool CanCut    => !_cut;

            /// <summary>
            /// 是否有结果
            /// </summary>
            /// <returns></returns>
            public bool HasResult() {
                // False when both totals are zero, for example before CalcOfflineData has run.
                return totalCost > 0 || totalGain > 0;
            }

            public override string ToString() {
                return "Gain:" + totalGain.ToCurrencyString() + " Cost:" + totalCost.ToCurrencyString();
            }

            public void SetOriginGain(double gain) {
                originTotalGain = totalGain = gain;
            }

            public void SetOriginCost(double cost) {
                originTotalCost = totalCost = cost;
            }

            /// <summary>
            /// After this, GetProfit is the whole gain, and the flag makes CanCut false.
            /// </summary>
            public void CutCost() {
                _cut      = true;
                totalCost = 0;
            }

            public void DoubleGain(float times) {
                _doubled   = true;
                totalGain = originTotalGain * times;
            }
        }

        /// <summary>
        /// Saves every room first, then every item held in those rooms.
        /// </summary>
        public void SaveRooms(bool forceDirty = true) {
            var rooms = AllRooms.ToArray();
            SaveSystem.instance.SaveManyData(rooms, forceDirty);
            SaveSystem.instance.SaveManyData(rooms.SelectMany(r => r.items).ToArray(), forceDirty);
        }

        public void SaveGuests(bool forceDirty = true) {
            _guest.Save(forceDirty);
        }

        public void SaveQuests(bool forceDirty = true) {
            _quest.Save(forceDirty);
        }

        /// <summary>
        /// Checks that the current save path belongs to this hotel before writing.
        /// </summary>
        public override void OnBeforeSave() {
            SavePath.AssertHotelIdMatch(hotelId);
        }

        /// <summary>
        /// Rooms load first; guest and quest data are loaded after them.
        /// </summary>
        public void LoadAll() {
            LoadRoomData();
            LoadGuestData();
            LoadQuestData();
        }

        #region Load

        /// <summary>
        /// 加载房间数据
        /// </summary>
        public void LoadRoomData() {
            // Any room in the hotel config but missing from the save is created from its preset
            // and saved. Saved items are linked to their rooms, missing preset items and employees
            // are restored, and each room's Config is set before grouping. Any failure is logged
            // and leaves _rooms unfilled.
            try {
                var items = SaveData<ItemData>.LoadList();
                var rooms = SaveSystem.instance.LoadRoomDataFolder(SaveData<RoomData>.TypePath);
                if (rooms == null)
                    throw new Exception("RoomDataNotFound");

                foreach (var newRoom in Config.rooms) {
                    if (rooms.All(r => r.id != newRoom.id)) {
                        Dbg.ErrorT(this, $"房间数据丢失,{newRoom.roomType},{newRoom.id}");
                        var roomData = CreateNewRoom(newRoom);
                        rooms.Add(roomData);
                        roomData.Save(true);
                    }
                }

                foreach (var roomData in rooms) {
                    var preset = Config.FindRoomOfId(roomData.id);

                    foreach (var item in items) {
                        if (item.roomId == roomData.id) {
                            roomData.LinkItem(item);
                        }
                    }

                    RecoverRoomData(preset, roomData);
                    roomData.Config = ConfigRoom.FindOfId(roomData.id);
                }

                BuildHotelRooms(rooms);
            } catch (Exception e) {
                Utility.Error(e, nameof(LoadRoomData));
            }
        }

        /// <summary>
        /// 加载游客数据
        /// </summary>
        public void LoadGuestData() {
            try {
                var guests = SaveData<GuestData>.LoadList();
                var groups = SaveData<GuestGroupData>.LoadList();
                OnLoadGroupData(groups, guests);
            } catch (Exception e) {
                Utility.Error(e, nameof(LoadGuestData));
            }
        }

        /// <summary>
        /// A null list adds nothing; errors are logged and not rethrown.
        /// </summary>
        void LoadQuestData() {
            try {
                var list = SaveData<QuestData>.LoadList();
                if (list != null) {
                    _quest.list.AddRange(list);
                }
            } catch (Exception e) {
                Utility.Error(e, nameof(LoadQuestData));
            }
        }

        #endregion

        /// <summary>
        /// The hotel record is saved first, then rooms with items, guests and quests.
        /// </summary>
        public void SaveAll(bool forceDirty = true) {
            this.Save(forceDirty);
            SaveRooms(forceDirty);
            SaveGuests(forceDirty);
            SaveQuests(forceDirty);
        }

        /// <summary>
        /// Makes this instance the current hotel, loads its config and reads its toy placements.
        /// The rooms are loaded later, by LoadAll.
        /// </summary>
        public override void OnLoad() {
            base.OnLoad();
            AsMain(this);
            LoadConfig();
            DataHelper.LoadCollectionData(this.toyPlaces);
        }

        public override void OnSave() {
            base.OnSave();
            DataHelper.SaveCollectionData(this.toyPlaces, true);
        }

        /// <summary>
        /// Runs after LoadAll. It computes the totals from the loaded rooms and starts an empty
        /// OfflineData for CalcOfflineData to fill.
        /// </summary>
        public void OnLoadComplete() {
            OnCompleteInit();
            offlineData = new OfflineData();
        }

        public override int Id => hotelId;

        #endregion

        public override void Dispose() {
            base.Dispose();
            Data = null;
        }

        #region Place


        /// <summary>
        /// Matches with ==, removes the entry from the collection and then calls Remove on it. It
        /// returns right after the removal, so the loop does not go on over the changed collection.
        /// </summary>
        public bool DisPlace(ToyPlaceData place) {
            foreach (var data in toyPlaces) {
                if (data == place) {
                    toyPlaces.Remove(data);
                    data.Remove();
                    return true;
                }
            }

            return false;
        }

        public int CountPlacedToy(int toyId) {
            int count = 0;
            foreach (var toyPlaceData in toyPlaces) {
                if (toyPlaceData.toyId == toyId) {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// With null data, a new placement is created for this hotel and added. Otherwise the given
        /// data is added only if it is not already in the collection.
        /// </summary>
        public ToyPlaceData FindOrAddPlace(int toyId, ToyPlaceData data) {
            if (data == null) {
                data = ToyPlaceData.Create(toyId, hotelId);
                toyPlaces.Add(data);
                return data;
            }

            if (toyPlaces.Contains(data)) {
                return data;
            }

            toyPlaces.Add(data);
            return data;
        }

        #endregion

        #region Coin

        /// <summary>
        /// When the stored day is before today's server date, the day restarts at today's midnight
        /// and the count goes back to zero.
        /// </summary>
        void ResetCollectTime() {
            var current = new DateTime(collectTime);
            var now = Game.GetServerDateTime();
            if (current.Date < now.Date) {
                collectTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).Ticks;
                collectCoin = 0;
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Nothing is added once today's cap is reached. Otherwise a roll in 0 to 99 passes only at
        /// 5 or below, about 5 times in 99, and adds 1 coin up to the cap. The return value is the
        /// amount actually added.
        /// </summary>
        public float CollectCoin() {
            ResetCollectTime();
            if (collectCoin >= Map.maxCollectCoin) {
                return 0;
            }

            if (UnityEngine.Random.Range(0f, 99f) > 5f) {
                return 0;
            }

            var coin = 1f;
            this.IsDirty = true;
            var older = collectCoin;
            collectCoin = Mathf.Min(Map.maxCollectCoin, collectCoin + coin);
            return collectCoin - older;
        }

        #endregion
    }
}
