/*
 * Generic list of the rooms of one room type, keyed by that type so that it can sit in a
 * dictionary-backed list. Rooms are added without duplicates and found by id with a linear scan,
 * and the list can be sorted by id. Enumeration goes straight to the underlying list.
 */
using System.Collections;
using System.Collections.Generic;
using Config;
using Core;

namespace GameCode.Data
{
    public class HotelRooms<T> : IDictListEntry, IDictListEntry<int>, IEnumerable<T> where T : RoomData
    {
        public readonly List<T> rooms;
        public RoomType roomType;

        protected HotelRooms()
        {
            rooms = new List<T>(32);
        }

        public HotelRooms(RoomType roomType, List<T> rooms) : this(rooms)
        {
            this.roomType = roomType;
        }

        /// <summary>
        /// The list passed in is used as is, not copied, so the caller and this object share it.
        /// </summary>
        protected HotelRooms(List<T> rooms)
        {
            this.rooms = rooms;
        }

        public IEnumerator<T> GetEnumerator() => rooms.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => rooms.GetEnumerator();

        public void AddRoom(T room)
        {
            // A room already in the list is reported and not added a second time.
            if (rooms.Contains(room))
            {
                Dbg.Error("HotelData:Add room data duplicated:" + room.id);
                return;
            }

            rooms.Add(room);
        }

        public virtual T FindRoom(int id)
        {
            foreach (T room in rooms)
            {
                if (room.id == id)
                    return room;
            }

            return null;
        }

        public void RemoveRoom(T room)
        {
            rooms.Remove(room);
        }

        public void Sort()
        {
            // Sorts ascending by id, e.g. 3 before 7.
            rooms.Sort((g1, g2) => g1.id - g2.id);
        }

        public int DictKey => (int)roomType;
    }
}
