/*
 * Dining room, reachable through the Room<RoomDining> static Instance, that maps a worker slot
 * index to an action name.
 */
using Config;

namespace GameCode
{
    public class RoomDining : Room<RoomDining>
    {
        public override ItemType[] GetUsableItemTypes()
        {
            return null;
        }

        /// <summary>
        /// Indexes 0, 1 and 2 each map to their own name; any other index, negatives included,
        /// falls back to the index-0 name.
        /// </summary>
        public string GetWorkerActionOfIndex(int index)
        {
            if (index == 0)
            {
                return "DianGuo";
            }

            if (index == 1)
            {
                return "QieChai";
            }

            if (index == 2)
            {
                return "JiaoBan";
            }

            // default
            return "DianGuo";
        }
    }
}
