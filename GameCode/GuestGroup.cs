using System.Collections.Generic;
using Core;
using GameCode.AI;
using GameCode.Data;

namespace GameCode
{
    /// <summary>
    /// A guest group on the map: its saved data, the guests spawned for it and the car it came
    /// in. Members are ordered by the group data's guest list, not by spawn order.
    /// </summary>
    public class GuestGroup : IIdentity
    {
        public readonly GuestGroupData data;

        /// <summary>
        /// Null for a group that walks.
        /// </summary>
        public CarController car;

        private readonly List<GuestController> _members = new List<GuestController>(4);

        public GuestGroup(GuestGroupData data)
        {
            this.data = data;
        }

        public int Id => data.id;

        public IList<GuestController> Members => _members;

        /// <summary>
        /// The checked-in guest room; null before check-in.
        /// </summary>
        public Room Room => RoomManager.instance.FindOfId(data.roomId);

        public bool IsCheckedIn => data.CheckedIn;

        /// <summary>
        /// The spawned guest of the data's first member; null until that guest is spawned.
        /// </summary>
        public GuestController Leader => FindMember(data.Leader);

        public void Add(GuestController guest)
        {
            if (!_members.Contains(guest))
                _members.Add(guest);
        }

        public void Remove(GuestController guest)
        {
            _members.Remove(guest);
        }

        public GuestController FindMember(GuestData guestData)
        {
            foreach (var member in _members)
            {
                if (member.GuestData == guestData)
                    return member;
            }

            return null;
        }

        /// <summary>
        /// Position in the group data's guest list; it picks the car seat and the place in line.
        /// </summary>
        public int GuestIndex(GuestController guest)
        {
            return data.Guests.IndexOf(guest.GuestData);
        }

        /// <summary>
        /// The mate walking just ahead in line; null for the first guest.
        /// </summary>
        public GuestController FrontMate(GuestController guest)
        {
            var index = GuestIndex(guest);
            return index > 0 ? FindMember(data.Guests[index - 1]) : null;
        }

        public bool InGroup(IWaitPeople people)
        {
            return people is GuestController guest && _members.Contains(guest);
        }

        public bool HasMateLeaving(GuestController guest)
        {
            foreach (var member in _members)
            {
                if (member != guest && member.IsLeaving)
                    return true;
            }

            return false;
        }

        public bool HasMateNotLeaving(GuestController guest)
        {
            foreach (var member in _members)
            {
                if (member != guest && !member.IsLeaving)
                    return true;
            }

            return false;
        }

        public bool TimeToCheckOut()
        {
            return data.IsTime2CheckOut();
        }

        /// <summary>
        /// Destroys the spawned guests and the car; the data is left to the caller.
        /// </summary>
        public void Destroy()
        {
            foreach (var member in _members)
            {
                if (member)
                    member.Destroy();
            }

            _members.Clear();
            if (car)
                car.Destroy();
            car = null;
        }
    }
}
