/*
 * Parking lot made of serialized ParkingSlot entries. During OnBuildRoom each slot is bound to its
 * saved ParkingSlotData and unlocked when the parking item's level reaches its locateId. A slot
 * tracks its parked CarController, and the monitor shows how many unlocked slots are empty. The
 * count refreshes on build, level-up and slot clear, and after each AddCar. On build the saved
 * cars are spawned back into their slots, and levelling the parking item unlocks the next slot
 * with a smoke effect.
 */
using System;
using System.Collections.Generic;
using Config;
using Core;
using GameCode.AI;
using GameCode.Data;
using GameCode.UI;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace GameCode
{
    [Serializable]
    public class ParkingSlot
    {
        // 是否从1开始 还是从0开始? 从1开始 和激活个数对应
        // 指定解锁顺序
        public int locateId;

        // 停车位的位置, 也是车的最终位置
        public Vector2 pos;
        public float checkDistance = 0.25f;
        public Direction.Type direction;
        /// <summary>
        /// Optional object shown while the slot is locked.
        /// </summary>
        public GameObject locker;
        public Transform enterPoint;

        /// 对于ParkingSlot而言,真正需要存储的数据是ParkingSlotData(停车位是否占用)
        /// 以下大部分的变量都可以通过roomData中获取, 
        /// 但是不应该拿到UI上用
        public ParkingSlotData Data { get; set; }

        /// <summary>
        /// Scene-side car. Empty needs both this to be null and the saved data to be empty, so a
        /// slot taken in data or in the scene is not empty.
        /// </summary>
        public CarController Car { get; set; }

        // 这个slot是否是空的,也就是没有car占据
        public bool Empty => Data.Empty && Car == null;

        public RoomParking Owner { get; set; }

        // 通过停车场的level进行赋值
        public bool Unlocked { get; set; }

        /// 在当前client上这个车位是否可用, 主要判断包括, unlocked, empty(server & client)
        public bool Usable => Unlocked && Empty;
       

        /// <summary>
        /// Must run before Empty, AddCar or Clear, which read Data and Owner; OnBuildRoom calls it
        /// for locateIds 1 up to the item's max level.
        /// </summary>
        public void InitParkingSlotData(RoomParking owner, ParkingSlotData data)
        {
            Data = data;
            Owner = owner;
        }

        public void SetLockStatus(int level)
        {
            // e.g. level 3 unlocks slots 1-3 and hides their lockers, while slot 4 stays locked.
            Unlocked = level >= locateId;
            if (locker)
            {
                locker.SetActive(!Unlocked);
            }
        }

        /// <summary>
        /// async void: spawns the saved group's car at the slot position and faces it along the
        /// slot direction. Car is set only then, so until the spawn finishes the slot is held only
        /// through Data.
        /// </summary>
        public async void InitSpawnCar(int id)
        {
            GuestGroupData group = HotelData.Guest.FindGroupByCar(id);
            CarController car = await HotelManager.instance.SpawnCar(group.carData, pos);
            // A failed spawn leaves Car unset.
            if (car == null) return;
            CarController controller = car.GetComponent<CarController>();
            controller.StopInDirection(Direction.GetData(direction).vector);
            Car = controller;
        }

        /// <summary>
        /// Links both ways: the slot holds the car, the car's data records this locateId and the
        /// slot data stores the car data. It then refreshes the count and saves the room.
        /// </summary>
        public void AddCar(CarController car)
        {
            Car = car;
            car.CarData.locateId = locateId;
            Data.carData = car.CarData;
            Owner.OnParkingChange();
            Owner.roomData.SaveRoom();
        }

        /// <summary>
        /// The car's locateId goes back to 0, below every 1-based slot id, and the slot data is
        /// emptied before the count refreshes.
        /// </summary>
        public void Clear()
        {
            if (Car != null)
            {
                Car.CarData.locateId = 0;
                Car = null;
            }

            Data.carData = null;
            Owner.UpdateParkingLotStatus();
        }
    }

    public class RoomParking : Room
    {
        public ParkingSlot[] slots;
        public Transform etcEnterPoint;
        private ParkingRoomData _data = null;

        /// <summary>
        /// The lot is always reported open, whatever the time or staffing.
        /// </summary>
        protected override CloseReason IsRoomInOpenStatus()
        {
            return CloseReason.OpenNow;
        }

        /// <summary>
        /// Left empty so that the base status handling does not run for the lot.
        /// </summary>
        protected override void OnRoomStatusChange(RoomStatus status, CloseReason reason)
        {
        }


        protected override void OnInitRoom()
        {
            // InitParkingSlots prepares the slot data that OnBuildRoom later fetches with
            // FindSlotData.
            _data = (ParkingRoomData)roomData;
            _data.InitParkingSlots();
        }
        
        // 更新停车场的状态
        public void UpdateParkingLotStatus()
        {
            // Counts slots that are both unlocked and empty, e.g. 5 slots with 3 unlocked and 1 of
            // those taken shows 2.
            int empty = 0;
            foreach (var slot in slots)
            {
                if (slot.Usable)
                {
                    ++empty;
                }
            }

            Monitor.SetNumber(empty);
        }

        public void OnParkingChange()
        {
            UpdateParkingLotStatus();
        }

        /// <summary>
        /// Searches by the 1-based locateId, unlike FindOfIndex, which uses the 0-based array
        /// position.
        /// </summary>
        public ParkingSlot FindOfLocateId(int index)
        {
            foreach (ParkingSlot slot in slots)
            {
                if (slot.locateId == index)
                {
                    return slot;
                }
            }

            return null;
        }

        public ParkingSlot FindUsableOfIndex(int index)
        {
            ParkingSlot slot = FindOfIndex(index);
           
            // Both a missing slot and an unusable slot give null.
            return slot?.Usable == true ? slot : null;
        }
        
        public ParkingSlot FindOfIndex(int index)
        {
            // An index past the end gives null.
            if (index >= slots.Length)
            {
                return null;
            }

            return slots[index];
        }

        /// <summary>
        /// Returns the first locked slot in array order, or the last slot when all are unlocked.
        /// </summary>
        public ParkingSlot FindLast()
        {
            for (int i = 0; i < slots.Length; i++)
            {
                ParkingSlot parkingSlot = slots[i];
                if (!parkingSlot.Unlocked)
                {
                    return parkingSlot;
                }
            }

            return slots[slots.Length - 1];
        }

        public ParkingSlot FindEmptySlot(bool random = false)
        {
            // Both modes test Empty, not Usable, so locked slots can be returned. Random mode
            // draws from the whole array and removes drawn occupied slots from the set, ending
            // with null once every slot has been drawn.
            if (random)
            {
                var parkingSlots = new HashSet<ParkingSlot>();
                foreach (var slot in slots)
                {
                    parkingSlots.Add(slot);
                }

                while (parkingSlots.Count > 0)
                {
                    var slot = slots.Random();
                    if (slot.Empty)
                    {
                        return slot;
                    }
                    parkingSlots.Remove(slot);
                }
            }
            else
            {
                foreach (var slot in slots)
                {
                    if (slot.Empty)
                    {
                        return slot;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by reference; a null car matches the first slot whose Car is unset.
        /// </summary>
        public ParkingSlot FindSlot(CarController car)
        {
            foreach (var slot in slots)
            {
                if (slot.Car == car)
                {
                    return slot;
                }
            }

            return null;
        }
        

        protected override void OnBuildRoom()
        {
            base.OnBuildRoom();
            // Only the first ParkingSlot item is handled (break). It is matched to its scene item
            // by locateId, and its max-level config decides how many slots, 1 to N, get data and a
            // lock state from the current level.
            foreach (var itemData in roomData.items)
            {
                if (itemData.ItemType == ItemType.ParkingSlot)
                {
                    // 停车场是pos定位
                    RoomItem item = FindRoomItemOfLocateId(itemData.locateId);
                    if (item == null)
                    {
                        Dbg.ErrorO(this, $"ParkingSlotNotFound: LocateId: {itemData.locateId}");
                        continue;
                    }

                    item.ItemData = itemData;
                    // 停车场ItemData只有一个 slot 的数量需要从停车场的ItemData中获取
                    for (int i = 1; i <= itemData.MaxLevelConfig.level; ++i)
                    {
                        // A slot missing for a locateId is logged and skipped, leaving its Data
                        // unset.
                        var slot = FindOfLocateId(i);
                        if (slot == null)
                        {
                            Dbg.ErrorO(this, $"初始化停车场数据失败:{itemData}");
                            continue;
                        }

                        ParkingSlotData parkingSlotData = _data.FindSlotData(i);
                        slot.InitParkingSlotData(this, parkingSlotData);
                        slot.SetLockStatus(itemData.level);
                    }

                    break;
                }
            }

            // The count is refreshed here and again after the saved cars are restored.
            UpdateParkingLotStatus();
            OnLoadDataBuild();
        }
        

        public override void OnAfterItemLevelUp(RoomItem item)
        {
            if (item.ItemType == ItemType.ParkingSlot)
            {
                // The new level equals the locateId of the slot it unlocks, e.g. level 4 unlocks
                // slot 4 with smoke at its position.
                int nowLevel = item.ItemData.level;
                var slot = FindOfLocateId(nowLevel);
                PoolManager.instance.SpawnFxs("act_smoke", slot.pos);
                slot.SetLockStatus(nowLevel);
                UpdateParkingLotStatus();
                // 立刻选中停车场升级的这个位置
                item.SelectParkingSlot();
            }
            else
            {
                // Other item types keep the base level-up behaviour.
                base.OnAfterItemLevelUp(item);
            }
        }

        #region BuildOldRoom

        private void OnLoadDataBuild()
        {
            // Saved car data is written to the slot at once, so Empty is already false before the
            // async spawn sets Car.
            foreach (var slot in slots)
            {
                var car = HotelData.Guest.FindCarOfLocateId(slot.locateId);
                if (car != null)
                {
                    slot.Data.carData = car;
                    slot.InitSpawnCar(car.id);
                }
            }

            // 重新刷新一遍停车场状态
            UpdateParkingLotStatus();
        }

        #endregion
    }
}
