/*
 * Holds one hotel room's saved state (id, unlock flag and staff list) plus runtime-only items and
 * skill modifiers rebuilt on create or load, and derives the room's economy from its config. Items
 * are not saved with the room; they are attached after the room exists via LinkItem and persisted
 * separately by SaveRoom. Income, salary, time and power figures sum config base values with item
 * gains and then pass through the skill modifiers, so InitRoomSkills must have run before any of
 * them is called.
 */
using Core;
using Config;
using UniRx;
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace GameCode.Data {
    [SaveData(path = SaveDataPath.Hotel, array = true)]
    [ES3Serializable]
    [Serializable]
    public class RoomData : SaveData<RoomData> {
        [ES3Serializable]
        public int id;
        [ES3Serializable]
        public bool unlocked;

        private ConfigRoom.Data _config;
        
        [ES3Serializable]
        public List<EmployeeData> employees;
        
        /// <summary>
        /// Not serialized with the room; OnLoad replaces it with an empty list and callers fill it
        /// through LinkItem.
        /// </summary>
        [System.NonSerialized, ES3NonSerializable]
        public List<ItemData> items = new List<ItemData>();

        /// <summary>
        /// Built by InitRoomSkills from TypeId; the Calc methods that apply skills use these
        /// without null checks.
        /// </summary>
        [System.NonSerialized, ES3NonSerializable]
        public SalaryReducer salaryReducer;

        [System.NonSerialized, ES3NonSerializable]
        public CoinBooster coinBooster;

        [System.NonSerialized, ES3NonSerializable]
        public ServiceTimeReducer serviceTimeReducer;
        
        [System.NonSerialized, ES3NonSerializable]
        public ItemLevelUpCostReducer itemLevelCostReducer ;

        public ConfigRoom.Data Config {
            get => _config ?? (_config = ConfigSource<ConfigRoom, ConfigRoom.Data>.FindOfId(id));
            set => _config = value;
        }

        public override int Id => id;

        public RoomType RoomType => Config.roomType;

        /// <summary>
        /// Room type scaled by 1000, the key the skill modifiers pass to Deployer; a type value of
        /// 3 gives 3000. Subclasses may override it.
        /// </summary>
        public virtual int TypeId => (int) RoomType * 1000;
        
        public bool IsGuestRoom => RoomType == RoomType.GuestRoom;
        public bool IsServeRoom => RoomType.IsService();

        public string RoomNumber {
            get {
                // Last two digits of the id prefixed with 1, so id 20507 gives 107; the id needs
                // at least two digits for Substring.
                string id = this.id.ToString();
                string str = id.Substring(id.Length - 2);
                return "1" + str;
            }
        }
        public virtual int UnlockedItemCount(ItemType itemType) {
            return items.Count(item => item.ItemType == itemType && item.Unlocked);
        }
        
        /// <summary>
        /// Ratio of summed current levels to summed max levels over coin-cost items only; levels 3
        /// and 5 against maxima 10 and 10 give 0.4. With no coin-cost items both sums are 0 and the
        /// float division yields NaN.
        /// </summary>
        public float ItemCompletion {
            get {
                float current = 0;
                float total = 0;
                foreach (var item in items) {
                    if (item.Config.costType == PlayerItemType.Coin) {
                        var maxConfig = item.MaxLevelConfig;
                        current += item.level;
                        total += maxConfig.level;
                    }
                }
                return current / total;
            }
        }

        /// <summary>
        /// Saves the room itself, then every linked item in one batch unless includeItem is false;
        /// forceDirty is passed to both.
        /// </summary>
        public void SaveRoom(bool includeItem = true, bool forceDirty = true) {
            this.Save(forceDirty);
            if (includeItem) {
                SaveSystem.instance.SaveManyData(items, forceDirty);
            }
        }

        /// <summary>
        /// All four modifiers share the same TypeId key; called from both OnCreate and OnLoad.
        /// </summary>
        public void InitRoomSkills() {
            salaryReducer = new SalaryReducer() {roomTypeId = TypeId};
            serviceTimeReducer = new ServiceTimeReducer() {roomTypeId = TypeId};
            itemLevelCostReducer = new ItemLevelUpCostReducer() {roomTypeId = TypeId};
            coinBooster = new CoinBooster() {roomTypeId = TypeId};
        }

        #region ------------------- Cost

        /// <summary>
        /// Sums what this room has cost on top of the hotel's default layout: the build price if
        /// the hotel config starts it locked but it is now unlocked, plus the level-up cost of each
        /// coin-cost item at its current level.
        /// </summary>
        public float CalcRoomTotalCost() {
            float cost = 0;
            var hotelRoom = HotelData.Data.Config.FindRoomOfId(id);
            if (!hotelRoom.unlocked && unlocked) {
                cost += Config.buildPrice;
            }
            foreach (var item in items) {
                // The item config is taken from the hotel layout entry at the same locateId, not
                // from the item's own id; items with no matching layout entry add nothing.
                var hotelItem = hotelRoom.FindItemAtLocate(item.locateId);
                if (hotelItem != null) {
                    var itemConfig = ConfigSource<ConfigItem,ConfigItem.Data>.FindOfId(hotelItem.id);
                    if (itemConfig != null && itemConfig.costType == PlayerItemType.Coin) {
                        cost += itemConfig.CalcLevelUpCost(item.level);
                    }
                }
            }
            return cost;
        }

        #endregion

        public int TotalOpenTime() {
            // Abs makes the order of open and close irrelevant; open at 32400 s and close at 61200
            // s gives 28800. The second and third windows are added only when the config has them.
            int totalTime = Mathf.Abs(Config.openTime.ToSeconds() - Config.closeTime.ToSeconds());

            if (Config.HasOpen2) {
                totalTime += Mathf.Abs(Config.openTime2.ToSeconds() - Config.closeTime2.ToSeconds());
            }

            if (Config.HasOpen3) {
                totalTime += Mathf.Abs(Config.openTime3.ToSeconds() - Config.closeTime3.ToSeconds());
            }

            return totalTime;
        }

        #region ------------------ 道具相关
        
        // 查找房间中所有房间道具
        public ItemData FindItemOfId(int itemId) {
            foreach (var item in items) {
                // 目前只设计了1个同类道具
                if (item.id == itemId) {
                    return item;
                }
            }
            return null;
        }

        // 虽然可以批量查找但房间类型只有那几个不麻烦
        public ItemData FindItemOfType(ItemType itemType, int index = -1) {
            foreach (var item in items) {
                // 目前只设计了1个同类道具
                if (item.ItemType == itemType) {
                    return item;
                }
            }
            return null;
        }

        // item是房间创建后获得的，不是存档得到的
        public void LinkItem(ItemData item) {
            items.Add(item);
        }

        #endregion

        #region ------------------ 员工相关

        public void AddEmployee(EmployeeData data) {
            // locateId is the employee's index at insertion; removal below does not renumber the
            // others.
            data.locateId = employees.Count;
            employees.Add(data);
            IsDirty = true;
        }

        /// <summary>
        /// Removes only the first employee with that id; an unknown id leaves the list and the
        /// dirty flag unchanged.
        /// </summary>
        public void RemoveEmployee(int employeeId) {
            for (int i = 0; i < employees.Count; i++) {
                if (employees[i].id == employeeId) {
                    RemoveEmployeeAt(i);
                    return;
                }
            }
        }

        public void RemoveEmployeeAt(int index) {
            employees.RemoveAt(index);
            IsDirty = true;
        }
        
        public EmployeeData FindEmployee(int workerId) {
            foreach (var employee in employees) {
                if (employee.id == workerId) {
                    return employee;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Matches only employees whose status is InHotel, unlike FindEmployee.
        /// </summary>
        public EmployeeData FindWorkingEmployee(int workerId) {
            foreach (var employee in employees) {
                if (employee.id == workerId && employee.status == (int)EmployeeStatus.InHotel) {
                    return employee;
                }
            }
            return null;
        }

        public EmployeeData FindLastEmployee() {
            if (employees.Count <= 0) {
                return null;
            }

            return employees[employees.Count - 1];
        }

        public ConfigEmployee.Data CanHireEmployeeConfig() {
            return CanHireEmployeeConfig(ConfigEmployee.FindOfRoom(HotelData.HotelId, id));
        }

        public ConfigEmployee.Data NewEmployeeConfig() {
            return NewEmployeeConfig(ConfigEmployee.FindOfRoom(HotelData.HotelId, id));
        }
        
        /// <summary>
        /// First config with no employee record at all, whatever that employee's status.
        /// </summary>
        public ConfigEmployee.Data NewEmployeeConfig(List<ConfigEmployee.Data> configs) {
            for (int i = 0; i < configs.Count; i++) {
                var c = configs[i];
                if (FindEmployee(c.id) == null) {
                    return c;
                }
            }
            return null;
        }        
        /// <summary>
        /// First config with no InHotel employee, so a listed employee in another status still
        /// makes its config hireable.
        /// </summary>
        public ConfigEmployee.Data CanHireEmployeeConfig(List<ConfigEmployee.Data> configs) {
            for (int i = 0; i < configs.Count; i++) {
                var c = configs[i];
                if (FindWorkingEmployee(c.id) == null) {
                    return c;
                }
            }
            return null;
        }

        public int GetEmployeeIndex(int workerId) {
            for (int i = 0; i < employees.Count; i++) {
                if (employees[i].id == workerId) {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Treats a null list as zero employees.
        /// </summary>
        public int EmployeeCount => employees?.Count ?? 0;

        #endregion

        #region ------------------ 房间属性相关

        public virtual float CalcSalary() {
            if (employees == null) {
                return 0;
            }
            
            float cost = 0;
            foreach (var employee in employees) {
                cost += employee.Config.salary;
            }

            // Salaries 50 and 70 sum to 120; a 0.25 salary-reduce skill then lowers it to 90.
            salaryReducer.Value(ref cost);
            return cost;
        }

        // 每小时的收益
        public virtual float CalcServiceIncome() {
            // Money-type item gains plus the config's base gain, then raised by the coin booster.
            float totalServiceIncome = 0;
            totalServiceIncome += CalcItemsGain(GainType.Money);

            totalServiceIncome += Config.gain;

            coinBooster.Value(ref totalServiceIncome);
            return totalServiceIncome;
        }

        public float CalcStatsFinal() {
            return CalcStatsIncome() - CalcSalary();
        }
        
        /// <summary>
        /// HallRoom uses the ticket-time boost as a fraction of ticketTime: a boost of 6 on a
        /// ticketTime of 30 gives 126 + 0.2 * 200 = 166. Entertaining, bar and dining rooms go
        /// through the guest-capacity formula, and other types take hourly service income times 24.
        /// </summary>
        public virtual float CalcStatsIncome() {
            switch (RoomType) {
                case RoomType.HallRoom:
                    float timeBoost = CalcTicketTimeBoost() / Config.ticketTime;
                    return 126 + timeBoost * 100 * 2;
                case RoomType.EntertainingRoom:
                case RoomType.BarRoom:
                case RoomType.DiningRoom:
                    return CalcStatsIncomeForService();
                default:
                    return CalcServiceIncome() * 24;
            }
        }

        protected float CalcStatsIncomeForService() {
            float baseIncome = CalcServiceIncome();
            // Number of guest loops the room's open time covers in a day.
            float loopPerDay = TotalOpenTime() / ConfigGame.Config.guestLoopTime;
            
            ConfigEmployee.Data empConfig = ConfigEmployee.FindSampleOfRoom(HotelData.HotelId, id, true);

            
            int guestPerLoop = Mathf.FloorToInt(ConfigGame.Config.guestWaitTime / Config.time); 
            int loop = EmployeeCount;
            int inCount = HotelData.Guest.InCount;

            // Guests served per loop are capped by guests in the hotel: 2 employees, 3 guests per
            // loop and a serve of 1 give 6, so with 4 guests in, the result is 4 * loopPerDay *
            // baseIncome.
            return Mathf.Min(loop * guestPerLoop * empConfig.serve, inCount) * loopPerDay * baseIncome;
        }

        protected float CalcItemsGain(GainType gt) {
            float gain = 0;
            foreach (var item in items) {
                // Only items with a gain are counted, and only when their config matches gt; a
                // config reporting itself locked is logged as an error and skipped.
                if (item.HasGain) {
                    var itemConfig = item.Config;
                    if (!itemConfig.Unlocked) {
                        Dbg.ErrorT(this, "CalcItemsGain Unlock ConfigMismatch: " + itemConfig.name);
                    } else if (itemConfig.gainType == gt) {
                        gain += itemConfig.gain;
                    }
                }
            }

            return gain;
        }

        public virtual float CalcTicketIncome() {
            float totalTicketIncome = 0;
            totalTicketIncome += CalcItemsGain(GainType.TicketMoney);

            totalTicketIncome += Config.tickets;

            // Same pattern as service income, using ticket-money item gains and the config's
            // ticket base.
            coinBooster.Value(ref totalTicketIncome);
            return totalTicketIncome;
        }

        public float CalcTicketTime() {
            float value = Config.ticketTime;
            value -= CalcTicketTimeBoost();
            // 电影院不能减
            if (RoomType != RoomType.HallRoom) {
                serviceTimeReducer.Value(ref value);
            }

            return value;
        }

        public float CalcServeTime() {
            float value = Config.time;
            value -= CalcServeTimeBoost();
            // Reduction is applied after the item boost, to the already shortened time.
            serviceTimeReducer.Value(ref value);

            return value;
        }

        public float CalcTicketTimeBoost() {
            float totalTicketTimeBoost = 0;
            totalTicketTimeBoost += CalcItemsGain(GainType.TicketTime);
            return totalTicketTimeBoost;
        }

        public float CalcServeTimeBoost() {
            float value = 0;
            value += CalcItemsGain(GainType.Time);
            return value;
        }

        #region ----------------------- Power

        int CalcItemsPowerCost() {
            int cost = 0;
            foreach (var item in items) {
                if (item.Unlocked) {
                    var itemConfig = item.Config;
                    // Power-generating items are left out of the cost, as are locked items.
                    if (itemConfig.Unlocked && itemConfig.gainType != GainType.Power) {
                        cost += itemConfig.powerCost;
                    }
                }
            }

            return cost;
        }

        public int CalcPowerCost() {
            return Config.power + CalcItemsPowerCost();
        }
        
        /// <summary>
        /// Config.power also appears in CalcPowerCost, so the base value adds equally to supply and
        /// cost; power gains are truncated to int before adding.
        /// </summary>
        public virtual float CalcPowerSupply() {
            return Config.power + (int) CalcItemsGain(GainType.Power);
        }

        #endregion

        /// <summary>
        /// Checks only the first open window, with open inclusive and close exclusive.
        /// </summary>
        public bool IsInDuty(TimeSpan timestamp) {
            var config = Config;
            int openTime = config.openTime.ToSeconds();
            int closeTime = config.closeTime.ToSeconds();
            int currTime = (int) timestamp.TotalSeconds;
            return openTime <= currTime && closeTime > currTime;
        }

        /// <summary>
        /// True when the time falls in any of the up to three windows.
        /// </summary>
        public bool InOpenTime(float time) {
            var config = Config;
            if (config.InTime(0, time))
                return true;
            if (config.InTime(1, time))
                return true;
            if (config.InTime(2, time))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the raw opening value of the first configured window starting later than time,
        /// not its seconds; when none does, the first window's opening is returned.
        /// </summary>
        public int NextOpenTime(float time) {
            var config = Config;
            for (int i = 0; i < 3; i++) {
                if (config.HasTime(i)) {
                    int opt = config.GetOpenTime(i);
                    if (time < (float)opt.ToSeconds())
                        return opt;
                }
            }
            return config.openTime;
        }

        public bool AnyEmployeeWorking() {
            if (employees == null)
                return false;
            
            foreach (var emp in employees) {
                if (emp.status == (int) EmployeeStatus.InHotel)
                    return true;
            }
            return false;
        }

        public bool IsMaximum(bool includePremium = false) {
            foreach (var item in items) {
                // Gems-cost items are ignored unless includePremium is set. An empty room
                // counts as maxed.
                if (item.Config.costType != PlayerItemType.Gems || includePremium) {
                    if (!item.MaxLevel)
                        return false;
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Static map shared by all rooms, keyed by room type.
        /// </summary>
        public static TypeDataMap<RoomType, RoomData> TypeMap { get; } = new TypeDataMap<RoomType, RoomData>();

        /// <summary>
        /// Empty hook for subclasses, given currTime and passTime.
        /// </summary>
        public virtual void AtTimeState(TimeSpan currTime, TimeSpan passTime) {
            
        }

        public override void OnCreate() {
            base.OnCreate();
            InitRoomSkills();
        }

        public override void OnLoad() {
            base.OnLoad();
            InitRoomSkills();
            
            // Replaces whatever the load produced so items linked afterwards start from an empty
            // list sized for 32.
            items = new List<ItemData>(32);
        }
        
        public override string ToString() {
            return "Id:" + id + ",Unlocked:" + unlocked;
        }
    }
}
