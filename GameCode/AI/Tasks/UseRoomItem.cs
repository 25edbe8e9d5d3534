/*
 * Finds a usable item in the shared room, claims it for this task, and publishes it through
 * roomItem and the onFindItem callback. FindItem chooses between any usable item and a typed
 * search. OnUpdate waits for room space when asked, and it fails when no item can be found or
 * claimed. The Seat property resolves the claimed seat from the item's preset and the inherited
 * SeatIndex. LeaveRoomItem uses that seat to stand the guest up later.
 */
using System;
using Config;
using UnityEngine;
using Core;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskDescription("找到房间道具并标记使用")]
    [TaskCategory("AI/Guest")]
    public class UseRoomItem : FindTableSeat
    {
        public SharedRoom room;
        public bool anyType;
        public bool random = true;
        /// <summary>
        /// Passed to every room search along with the other item criteria.
        /// </summary>
        public int userCount = 1;
        public bool waitForSpace = true;
        
        [SerializeField]
        private ItemTypes itemTypes;
        public SharedRoomItem roomItem;
        public Action<RoomItem> onFindItem;
        
        private Config.ItemType[] GetItemType()
        {
            return itemTypes?.array;
        }

        public void SetItemTypes(params ItemType[] types)
        {
            // The container is created on demand, so types can be set from code on a task built
            // without inspector data.
            if (itemTypes == null) itemTypes = new ItemTypes();
            itemTypes.array = types;
            
        }

        public override Seat Seat
        {
            get
            {
                if (roomItem.Value == null)
                {
                    return null;
                }

                var preset = roomItem.Value.Preset;
                // Unity's bool check also treats a destroyed preset as missing.
                if (!preset)
                {
                    return null;
                }

                return preset.FindSeatOfIndex(SeatIndex);
            }
        }

        private RoomItem FindItem()
        {
            var r = room.Value;
            // anyType, or having no types configured, falls back to any usable item; otherwise the
            // typed search runs with random and userCount passed through.
            if (anyType)
            {
                return r.FindAnyUsableItem(userCount);
            }
            
            var types = GetItemType();
            if (types == null)
            {
                return r.FindAnyUsableItem(userCount);
            }
            
            return r.FindUsableItemOfTypeRandom(this.random, this.userCount, types);
        }

        public override void OnPoseEnd(GameObject target)
        {
            if (roomItem.Value)
            {
                roomItem.Value.OnItemPoseEnd(target);
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (room.Value == null)
            {
                Dbg.ErrorT(this, $"RoomMissing,{gameObject}");
                return TaskStatus.Failure;
            }

            // Without space the task stays Running and tries again next tick instead of failing.
            if (waitForSpace && !room.Value.HasRoomSpace)
            {
                return TaskStatus.Running;
            }
            
            var item = FindItem();
            if (item == null)
            {
                return TaskStatus.Failure;
            }

            // StartUse receives this task; a refusal fails the task without touching roomItem.
            if (!item.StartUse(this))
            {
                return TaskStatus.Failure;
            }
            
            SetRoomItem(item);
            
            return TaskStatus.Success;
        }

        void SetRoomItem(RoomItem item)
        {
            roomItem.Value = item;
            // The callback runs after roomItem is set, so handlers can read the item from the
            // shared variable.
            onFindItem?.Invoke(item);
        }
    }
    
    /// <summary>
    /// Non-generic subclass that gives the serialized itemTypes field a concrete type.
    /// </summary>
    [Serializable]
    public class ItemTypes : PickArray<ItemType> {}
}
