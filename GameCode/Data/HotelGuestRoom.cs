/*
 * Guest-room collection of the hotel: a typed view over the base room list that casts each entry
 * to GuestRoomData. It links loaded guest groups back to their rooms. It also answers search and
 * count queries: free rooms, rooms of a given size, a dirty room to clean, a room that fits a
 * group, and overall occupancy.
 */
using System.Collections.Generic;
using Config;
using Core;

namespace GameCode.Data
{
    public class HotelGuestRoom : HotelRooms<RoomData>
    {
        public HotelGuestRoom(List<RoomData> rooms) : base(rooms)
        {
            roomType = RoomType.GuestRoom;
        }

        public void LinkGroupData(GuestGroupData ggd)
        {
            // A room's group id is not saved, so after loading, each group's roomId is used to
            // restore the link.
            var room = FindGuestRoom(ggd.roomId);
            if (room != null)
                room.groupId = ggd.id;
        }

        public int CountRoomLeft()
        {
            var count = 0;
            foreach (var room in rooms)
                if (((GuestRoomData)room).CanCheckIn(1))
                    ++count;
            return count;
        }

        public int CountUnlockedRoomOfSize(int size)
        {
            int count = 0;
            foreach (GuestRoomData room in rooms)
            {
                if (room.Size == size && room.unlocked)
                    ++count;
            }
            return count;
        }

        public IEnumerable<GuestRoomData> Rooms
        {
            get
            {
                foreach (var room in rooms)
                    yield return (GuestRoomData)room;
            }
        }

        public GuestRoomData FindGuestRoom(int id)
        {
            return (GuestRoomData)FindRoom(id);
        }

        public GuestRoomData FindDirtyRoom()
        {
            foreach (GuestRoomData room in rooms)
                if (room.unlocked && room.dirty > 0)
                    return room;
            return null;
        }

        public GuestRoomData FindRoomForGuest(int guestCount)
        {
            // Returns the first fitting room in list order, not the smallest one that fits.
            foreach (GuestRoomData room in rooms)
            {
                if (room.CanCheckIn(guestCount))
                    return room;
            }

            return null;
        }

        public (int totalGuest, int totalSlots) Occupancy()
        {
            int totalSlots = 0;
            int totalGuest = 0;
            foreach (GuestRoomData room in rooms)
            {
                // Slots come only from unlocked rooms, while guests are counted in any room that
                // is not empty.
                if (room.unlocked)
                    totalSlots += room.Size;

                if (!room.Empty)
                    totalGuest += room.GuestGroup.Size;
            }

            return (totalGuest, totalSlots);
        }
    }
}
