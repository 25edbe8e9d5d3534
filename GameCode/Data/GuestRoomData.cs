/*
 * Guest room state: which guest group occupies the room, how dirty it is, and whether a group of a
 * given size can check in. Occupancy is held only as a group id, and the group itself is looked up
 * lazily through the hotel's guest data. Check-in and check-out set or clear that id. Dirtying or
 * cleaning the room marks it for saving.
 */
using System;
using UniRx;
using UnityEngine.Assertions;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    public class GuestRoomData : RoomData
    {
        private readonly LazyDataDefault<GuestGroupData> _groupData = new LazyDataDefault<GuestGroupData>(gId => HotelData.Guest.FindGroup(gId));

        //不会存储,由GuestGroupData关联
        [NonSerialized]
        [ES3NonSerializable]
        public int groupId;

        [ES3Serializable]
        public float dirty;

        public bool IsRoomDirty
        {
            get { return dirty > 0; }
        }

        public int Size
        {
            get { return Config.size; }
        }

        public GuestGroupData GuestGroup
        {
            get { return _groupData.Get(groupId); }
        }

        /// <summary>
        /// Example: a room type with value 3 at level 2 gives 3002, so each type and level pair
        /// gets its own id while the level stays below 1000.
        /// </summary>
        public override int TypeId
        {
            get { return (int)RoomType * 1000 + (int)Config.level; }
        }

        public void OnCheckIn(GuestGroupData data)
        {
            groupId = data.id;
        }

        public void OnCheckOut()
        {
            groupId = 0;
        }

        public bool CanCheckIn(int count)
        {
            // A room takes a group only if it is unlocked, clean and empty, and has at least as
            // many places as the group has members.
            return unlocked && !IsRoomDirty && Empty && Size >= count;
        }

        public bool Empty
        {
            // If the group id is set but no group is found, the lifted comparison with null is
            // false, so the room counts as not empty.
            get { return groupId == 0 || GuestGroup?.Size <= 0; }
        }

        public bool Full
        {
            get { return groupId != 0 && GuestGroup?.Size >= Size; }
        }

        public bool CheckedIn
        {
            get { return unlocked && !Empty; }
        }

        public void DirtRoom()
        {
            SetRoomDirty(100);
        }

        public void CleanRoom()
        {
            SetRoomDirty(0);
        }

        private void SetRoomDirty(float d)
        {
            dirty = d;
            IsDirty = true;
        }
    }
}
