/*
 * Extension predicates that group RoomType and ItemType values.
 */
namespace Config
{
    public static class TypeUtility
    {
        /// <summary>
        /// True for six types: DiningRoom, SpringRoom, BarRoom, EntertainingRoom, MuseumRoom and
        /// MassageRoom. Every other value, None and Max included, gives false.
        /// </summary>
        public static bool IsService(this RoomType roomType)
        {
            switch (roomType)
            {
                case RoomType.DiningRoom:
                case RoomType.SpringRoom:
                case RoomType.BarRoom:
                case RoomType.EntertainingRoom:
                case RoomType.MuseumRoom:
                case RoomType.MassageRoom:
                    {
                        return true;
                    }
            }
            return false;
        }

        public static bool IsStaffRoom(this RoomType roomType)
        {
            // Adds HallRoom and CleanRoom to the service set, for eight types in all; GuestRoom,
            // ParkingRoom, PowerRoom and AdTower stay false.
            return IsService(roomType) || roomType == RoomType.HallRoom || roomType == RoomType.CleanRoom;
        }

        /// <summary>
        /// True only for ParkingSlot and Static.
        /// </summary>
        public static bool IgnoreOnBuild(this ItemType roomType)
        {
            return roomType == ItemType.ParkingSlot || roomType == ItemType.Static;
        }
    }
}
