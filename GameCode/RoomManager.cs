/*
 * Central registry of rooms, kept sorted by roomId. InitAndBuild initialises each room and caches
 * it by RoomType. It schedules one salary event per staffed room type plus the hourly income and
 * timed dirt events, then returns the rooms' pending load handles. OnInitialized runs after those
 * loads to clear the loaders, refresh open status and recompute the speed-clean flag. It also
 * settles hourly parking and guest-room income and the salaries against HotelData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Core;
using Config;
using GameCode.AI;
using GameCode.Data;
using GameCode.UI;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Tilemaps;
using Random = UnityEngine.Random;

namespace GameCode
{
    public class RoomManager : ClassGameSystem<RoomManager>
    {
        private List<Room> _rooms;
        /// <summary>
        /// Type cache keyed by (int)RoomType and filled only in InitAndBuild; rooms registered
        /// after that are in _rooms but not in this cache.
        /// </summary>
        private Dictionary<int, List<Room>> _typeSortedRooms;

        public List<Room> Rooms => _rooms;

        protected override void OnAwake()
        {
            _rooms = new List<Room>(128);
            _typeSortedRooms = new Dictionary<int, List<Room>>(32);
        }

        public Room FindOfId(int roomId)
        {
            foreach (Room room in _rooms)
            {
                if (room.roomId == roomId)
                {
                    return room;
                }
            }

            return null;
        }

        public List<Room> FindRoomsOfType(RoomType roomType)
        {
            // Returns null, not an empty list, when no room of that type was cached; otherwise it
            // returns the cached list itself, which UnRegister changes.
            _typeSortedRooms.TryGetValue((int) roomType, out var rooms);
            return rooms;
        }

        public bool AnyUnlockedOfType(RoomType roomType)
        {
            return CountUnlockedOfType(roomType) > 0;
        }

        public int CountUnlockedOfType(RoomType roomType)
        {
            int count = 0;
            foreach (var room in _rooms)
            {
                if (room.RoomType == roomType && room.Unlocked)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// index counts only rooms of the given type, in roomId order, locked ones included; e.g.
        /// index 1 returns the second such room by id, and an index past the end gives null.
        /// </summary>
        public Room FindOfType(RoomType roomType, int index = 0)
        {
            int count = 0;
            foreach (Room room in _rooms)
            {
                if (room.RoomType == roomType)
                {
                    if (count == index)
                    {
                        return room;
                    }

                    count++;
                }
            }

            return null;
        }

        /// <summary>
        /// No distance is measured: the result is the first unlocked room of the type in roomId
        /// order.
        /// </summary>
        public Room FindNearestOfType(RoomType roomType)
        {
            foreach (var room in _rooms)
            {
                if (room.Unlocked && room.RoomType == roomType)
                {
                    return room;
                }
            }

            return null;
        }

        /// <summary>
        /// An explicit cast of the first room of that type; a room of another class makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public T FindOfType<T>(RoomType roomType) where T : Room
        {
            return (T) FindOfType(roomType);
        }

        public T FindOfType<T>() where T : Room
        {
            foreach (Room room in _rooms)
            {
                // Exact type match, so subclasses of T are not found.
                if (room.GetType() == typeof(T))
                {
                    return (T) room;
                }
            }

            return null;
        }

        /// <summary>
        /// Same as FindNearestOfType, but the room must also be inside its open time.
        /// </summary>
        public Room FindNearestOpenedOfType(RoomType roomType)
        {
            foreach (var room in _rooms)
            {
                if (room.Unlocked && room.RoomType == roomType && room.InOpenTime())
                {
                    return room;
                }
            }

            return null;
        }

        public Room FindWithName(string roomName)
        {
            return null;
        }

        public void Register(Room room)
        {
            // Duplicates are ignored. Each add re-sorts with an id-difference comparer, e.g. ids 5
            // and 2 compare as 3, so 2 comes first and first-match lookups prefer the lowest id.
            if (_rooms.Contains(room))
            {
                return;
            }

            _rooms.Add(room);
            _rooms.Sort((room1, room2) => room1.roomId - room2.roomId);
        }

        public void UnRegister(Room room)
        {
            // Removes the room from both the list and the type cache, so no later lookup returns
            // it.
            _rooms.Remove(room);
            if (_typeSortedRooms.TryGetValue((int) room.RoomType, out var list))
            {
                list.Remove(room);
            }
        }

        #region Clean

        public RoomGuest FindDirtyGuestRoom()
        {
            var guestRooms = FindRoomsOfType(RoomType.GuestRoom);
            // The foreach's explicit RoomGuest type casts each cached entry; the result is the
            // first unlocked dirty room with no active cleaner, in cache order.
            foreach (RoomGuest guestRoom in guestRooms)
            {
                if (!guestRoom.IsCleaning && guestRoom.IsDirty && guestRoom.Unlocked)
                {
                    return guestRoom;
                }
            }

            return null;
        }

        public void CleanAllGuestRooms()
        {
            var guestRooms = FindRoomsOfType(RoomType.GuestRoom);
            foreach (RoomGuest guestRoom in guestRooms)
            {
                // Cleans every cached guest room, locked or not, and each clean recomputes the
                // speed-clean flag.
                guestRoom.CleanRoom();
            }
        }

        /// <summary>
        /// Speed clean is on when there is no cleaning room, off when the cleaning room is open and
        /// staffed, and otherwise follows whether any guest room is dirty; e.g. a closed cleaning
        /// room with one dirty guest room gives true.
        /// </summary>
        private bool SpeedCleanEnabled()
        {
            var room = FindOfType(RoomType.CleanRoom);
            if (room == null)
            {
                return true;
            }

            if (room.InOpenTime() && room.GetWorkerCount() > 0)
            {
                return false;
            }

            // 检查房间是否有脏的
            return HasGuestRoomDirty();
        }

        private bool HasGuestRoomDirty()
        {
            var rooms = FindRoomsOfType(RoomType.GuestRoom);
            foreach (RoomGuest room in rooms)
            {
                // Locked rooms count too, unlike in FindDirtyGuestRoom.
                if (room.IsDirty)
                {
                    return true;
                }
            }

            return false;
        }

        public void UpdateGuestRoomDirty()
        {
            // Forces a notification even when the value is unchanged, so listeners refresh on
            // every call.
            HotelManager.instance.HotelState.SpeedCleanEnabled.SetValueAndForceNotify(SpeedCleanEnabled());
        }

        #endregion

        public void End()
        {
            foreach (var room in _rooms)
            {
                room.ClearOrders();
            }
        }

        private void AddCacheRooms(Room room)
        {
            // A type's list is created the first time a room of that type is cached.
            int key = (int) room.RoomType;
            if (!_typeSortedRooms.TryGetValue(key, out var list))
            {
                list = new List<Room>(64);
                _typeSortedRooms[key] = list;
            }

            list.Add(room);
        }

        public AsyncOperationHandle[] InitAndBuild()
        {
            // Records which room types already have a salary event, so each staffed type
            // (MaxWorker > 0) gets one event rather than one per room.
            var salaryTypes = new HashSet<RoomType>();
            foreach (var room in _rooms)
            {
                // For each room in roomId order: InitRoom, then the salary check, then caching,
                // then CompleteInitRoom.
                room.InitRoom();
                if (room.MaxWorker > 0 && salaryTypes.Add(room.RoomType))
                {
                    RegisterServiceRoomDailySalary(room.RoomType);
                }

                AddCacheRooms(room);
                room.CompleteInitRoom();
            }

            // The events and load handles are produced only after every room has finished init.
            RegisterRoomEvents();
            return GetLoadingTasks();
        }

        /// <summary>
        /// Adds a repeating hourly income event that passes one hour, and a timed dirt event at the
        /// configured getUpTime.
        /// </summary>
        private void RegisterRoomEvents()
        {
            // 每房间小时结算
            TimeSystem.instance.AddEveryEvent(TimeType.Hour, new TimeAction
            {
                title = "房间每小时结算",
                action = () => OnRoomHourEvent(1),
                target = this,
            });
            // 房间脏迹生成
            TimeSystem.instance.AddTimeEvent(new TimeAction
            {
                title = "房间垃圾",
                timeId = ConfigGame.Config.getUpTime,
                action = OnGuestRoomProductDirt,
                target = this
            });
        }

        /// <summary>
        /// hour scales both incomes. |= still calls the second gain when the first pays, and the
        /// coin effect and sound play once if either one paid.
        /// </summary>
        public void OnRoomHourEvent(int hour)
        {
            bool any = false;
            any |= OnParkingRoomHourGain(hour);
            any |= OnGuestRoomHourGain(hour);

            if (any)
            {
                // UIPocket.Current may be absent; the sound plays either way.
                if (UIPocket.Current)
                    UIPocket.Current.PlayCoinGainFx();
                SoundManager.instance.PlaySfxNoCollide("Sfx_Gold");
            }
        }

        private bool OnParkingRoomHourGain(int hour)
        {
            // Hourly gain times hour, e.g. 10 per hour over 1 hour requests 10; the hint shows the
            // amount AddMoney reports, not the request.
            float income = HotelData.Data.GetParkingHourGain();
            if (income > 0)
            {
                income *= hour;
                var realAdd = HotelData.Data.AddMoney(income);
                UITool.PopProfitHint(RoomType.ParkingRoom, (float) realAdd);
                return true;
            }

            return false;
        }

        private bool OnGuestRoomHourGain(int hour)
        {
            float income = 0;
            // Sums from saved data, not scene rooms; e.g. two checked-in rooms earning 5 and 8
            // give 13 per hour.
            foreach (GuestRoomData guestRoom in HotelData.GuestRoom.Rooms)
            {
                if (guestRoom.CheckedIn)
                {
                    income += guestRoom.CalcServiceIncome();
                }
            }

            if (income > 0)
            {
                income *= hour;
                var realAdd = HotelData.Data.AddMoney(income);
                UITool.PopProfitHint(RoomType.GuestRoom, (float)realAdd);
                return true;
            }

            return false;
        }

        private void RegisterServiceRoomDailySalary(RoomType roomType)
        {
            // The salary event is set one time step after the type's last close time in config.
            ConfigRoom.Data config = ConfigRoom.FindOfType(roomType);
            TimeSystem.instance.AddTimeEvent(new TimeAction
            {
                title = "房间工资结算",
                timeId = config.GetLastCloseTime().TimeIdAdd(1),
                action = () => OnRoomSalary(roomType),
                target = this
            });
        }

        private void OnRoomSalary(RoomType roomType)
        {
            // salaryDeal is a running total across every room of the type; coin is read once,
            // before the loop.
            float salaryDeal = 0;
            var dataRooms = HotelData.Data.FindRoomsOfType(roomType);
            double coin = HotelData.Data.GetCoin;
            // 扣除金额
            foreach (RoomData room in dataRooms)
            {
                for (int i = 0; i < room.employees.Count; i++)
                {
                    EmployeeData employee = room.employees[i];
                    float salary = employee.Config.salary;
                    // 账户里金额不足
                    salaryDeal += salary;
                    // Once the running total passes the coin, employees the room's config does not
                    // list are removed, and i-- keeps the index on the next employee. E.g. with
                    // coin 100 and salaries 60, 60, the total hits 120 on the second, which is
                    // removed unless config lists it.
                    if (salaryDeal > coin && !HotelData.Data.Config.FindRoomOfId(room.id).HasEmployee(employee.id))
                    {
                        // 不是正常雇员被开除了
                        UITool.ShowUIStringToast("SalaryOut", true);
                        room.RemoveEmployeeAt(i--);
                    }
                }
            }

            // Charges the accumulated total in one call, and the hint shows it as a negative
            // amount.
            HotelData.Data.CostMoney(salaryDeal,true);
            // 弹出扣钱信息
            // 在扣钱面板上进行弹出
            UITool.PopProfitHint(roomType, -salaryDeal);
            SoundManager.instance.PlaySfxNoCollide("Sfx_Gold");
        }


        private void OnGuestRoomProductDirt()
        {
            // Entries are cast to RoomGuest only when their data marks them as guest rooms.
            var rooms = RoomManager.instance.FindRoomsOfType(RoomType.GuestRoom);
            foreach (var room in rooms)
            {
                if (room.roomData.IsGuestRoom)
                {
                    ((RoomGuest) room).TimeToDirt();
                }
            }
        }

        #region InitAllRoom

        /// <summary>
        /// Runs after the handles from InitAndBuild finish: each room's loader is cleared and its
        /// open status refreshed, then speed clean is recomputed once.
        /// </summary>
        public void OnInitialized()
        {
            ClearLoadingTasks();
            UpdateGuestRoomDirty();
        }

        private void ClearLoadingTasks()
        {
            Rooms.ForEach(r =>
            {
                r.startLoader.Clear();
                r.UpdateRoomOpenStatus();
            });
        }

        private AsyncOperationHandle[] GetLoadingTasks()
        {
            // Flattens every room's startLoader handles into one array for the caller to wait on.
            return Rooms.SelectMany(r => r.startLoader.handles).ToArray();
        }

        #endregion
    }
}
