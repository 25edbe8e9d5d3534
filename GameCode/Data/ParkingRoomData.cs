/*
 * Parking room whose slots are built at runtime from its parking-slot item rather than saved.
 * InitParkingSlots must run before ParkingSlots is read, because the getter throws until then. It
 * creates one slot for each level up to the item's maximum level, numbered from 1. The unlocked
 * slot count is the item's current level, and service income scales with the number of occupied
 * slots.
 */
using System;
using System.Linq;
using Config;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    public class ParkingRoomData : RoomData
    {
        [NonSerialized]
        [ES3NonSerializable]
        private ParkingSlotData[] _slots;

        [ES3NonSerializable]
        public ParkingSlotData[] ParkingSlots
        {
            get
            {
                if (_slots == null)
                    throw new NullReferenceException("ParkingSlotsNotInitialized");
                return _slots;
            }

            set => _slots = value;
        }

        public void InitParkingSlots()
        {
            var parkingItem = items.First(item => item.ItemType == ItemType.ParkingSlot);

            if (parkingItem == null)
                throw new NullReferenceException("ParkingSlotItemNotFound");

            var maxLevelCount = parkingItem.MaxLevelConfig.level;
            ParkingSlots = new ParkingSlotData[maxLevelCount];
            for (var i = 1; i <= maxLevelCount; ++i)
                ParkingSlots[i - 1] = new ParkingSlotData
                {
                    index = i
                };
        }

        public override int UnlockedItemCount(ItemType itemType)
        {
            var item = FindItemOfType(itemType);
            if (itemType == ItemType.ParkingSlot)
            {
                return item!.level;
            }

            return base.UnlockedItemCount(itemType);
        }

        public override float CalcServiceIncome()
        {
            // Example: a base of 10 with 3 occupied slots gives 30, and with no occupied slots it
            // gives 0.
            return base.CalcServiceIncome() * ParkingSlots.Count(data => !data.Empty);
        }

        public ParkingSlotData FindSlotData(int index)
        {
            // Returns null when no slot has that index.
            return ParkingSlots.FirstOrDefault(slot => slot.index == index);
        }
    }
}
