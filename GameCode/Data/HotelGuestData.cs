/*
 * Holds the hotel's guest groups in one list and manages their whole lifecycle: spawning groups of
 * randomly configured guests (optionally arriving by car), checking them into and out of guest
 * rooms, relinking loaded guests to their groups, and destroying them. Check-in and check-out
 * persist or delete the group through SaveSystem, and Save writes every checked-in group together
 * with its guests. Lookups by id, room, car or car location are linear scans that return the first
 * match or null.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Config;
using Pathfinding.Util;

namespace GameCode.Data
{
    public class HotelGuestData
    {
        /// <summary>
        /// Starts with capacity 512, so the list does not reallocate until it holds more than 512
        /// groups.
        /// </summary>
        public readonly List<GuestGroupData> groups;
        public HotelGuestData() => this.groups = new List<GuestGroupData>(512);
        
        /// <summary>
        /// Counts guests, not groups: checked-in groups of sizes 2 and 1 plus an out group of 3
        /// give 3.
        /// </summary>
        public int InCount => this.groups.Where(g => g.CheckedIn).Sum(g => g.Size);
        public IEnumerable<GuestData> Guests
        {
            get
            {
                foreach (var group in groups)
                foreach (var guest in group.Guests)
                    yield return guest;
            }
        }
        
        /// <summary>
        /// Ids are the hash of a fresh Guid, so they are random ints rather than sequential.
        /// </summary>
        public static int GetGuestGuid() => Guid.NewGuid().GetHashCode();
        public static int GetGroupGuid() => Guid.NewGuid().GetHashCode();

        private void RemoveGroup(GuestGroupData ggd)
        {
            ggd.OnDestroy();
            groups.Remove(ggd);
        }

        private void RemoveGuest(GuestData gd)
        {
            gd.OnDestroy(); 
        }

        /// <summary>
        /// Guests are only told to destroy themselves and are not removed from ggd.Guests, so
        /// iterating that list here is not disturbed. The save record is deleted only for a
        /// checked-in group when save is true.
        /// </summary>
        public void DestroyGroup(GuestGroupData ggd, bool save = false)
        {
            if (save && ggd.CheckedIn)
                SaveSystem.instance.DeleteGuestGroup(ggd);
            
            foreach (var guest in ggd.Guests)
                this.RemoveGuest(guest);
            
            this.RemoveGroup(ggd);
        }
        /// <summary>
        /// Assumes gd.groupId matches an existing group. The group is dropped only when asked and
        /// the guest was its last member.
        /// </summary>
        public void DestroyGuest(GuestData gd, bool destroyGroup = false)
        {
            var group = this.FindGroup(gd.groupId);
            group.Guests.Remove(gd);
            this.RemoveGuest(gd);
            
            if (destroyGroup && group.Empty)
                this.RemoveGroup(group);
        }
        
        public void ClearGuests()
        {
            // Iterates a copy because DestroyGroup removes entries from groups, and changing a
            // List during foreach throws.
            foreach (var group in groups.ToArray()) 
                DestroyGroup(group, true);
        }

        private static ConfigGuest.Data RandomGuestModel() =>
                ConfigGuest.FindAll(true).Random();
        
        private ConfigCar.Data GetCarModel() => RandomCarModel();
        
        public static ConfigCar.Data RandomCarModel() =>
                ConfigCar.FindAll(true).Random();

        public GuestGroupData FindGroup(int id)
        {
            foreach (var ggd in groups)
            {
                if (ggd.id == id)
                    return ggd;
            }
            return null;
        }

        public GuestGroupData FindGroupByRoom(int roomId)
        {
            foreach (var ggd in groups)
            {
                if (ggd.roomId == roomId)
                    return ggd;
            }

            return null;
        }

        /// <summary>
        /// Called after loading: guests are bucketed by groupId and each group gets its own bucket.
        /// Groups with no guests get a null list and an error is logged, while guests whose groupId
        /// matches no group are ignored. Each group is also relinked to its room first.
        /// </summary>
        public void LinkGuestGroupData(IList<GuestData> guests)
        {
            var guestDict = from g in guests group g by g.groupId into ks
                select new { groupId = ks.Key, data = ks };
            var groupDict = guestDict.ToDictionary(k => k.groupId);

            foreach (var group in groups)
            {
                HotelData.GuestRoom.LinkGroupData(group);
                
                if(groupDict.TryGetValue(group.id, out var entry)) 
                    group.InitGuestList(entry.data);
                else
                {
                    group.InitGuestList(null);
                    Dbg.Error($"读取客户组数据错误,组员未找到:{group}");
                }
            }
        }

        private GuestData NewGuestData(int? id = null)
        {
            // With no id a random enabled guest config is chosen, otherwise the config with that
            // id.
            var data = !id.HasValue ? RandomGuestModel() : ConfigGuest.FindOfId((int) id);
            return new GuestData
            {
                id = GetGuestGuid(), 
                model = data.id, 
                Config = data
            };
        }
        public GuestGroupData SpawnGuest(int count)
        {
            var newGroup = new GuestGroupData(count)
            {
                id = GetGroupGuid()
            };

            for( var i = 0; i < count; i++)
            {
                var newGuest = this.NewGuestData();
                newGuest.SetGroup(newGroup);

                newGroup.Guests.Add(newGuest);
            }
            
            this.groups.Add(newGroup);
            return newGroup;
        }
        
        public GuestGroupData SpawnGuestOfId(int id)
        {
            var newGroup = new GuestGroupData(1)
            {
                id = GetGroupGuid()
            };

            var newGuest = this.NewGuestData(id);
            newGuest.SetGroup(newGroup);
            newGroup.Guests.Add(newGuest);
            
            this.groups.Add(newGroup);
            return newGroup;
            
        }
        
        /// <summary>
        /// Only removes the group from the list; unlike DestroyGroup it calls no OnDestroy and
        /// touches no save data.
        /// </summary>
        public void UnSpawnGuest(GuestGroupData guestGroup)
        {
            groups.Remove(guestGroup);
        }

        public void UnSpawnGuest(GuestData guest)
        {
            UnSpawnGuest(guest.Group);
        }

        private CarData NewCarData()
        {
            var ctr = GetCarModel();
            return new CarData
            {
                id = Guid.NewGuid().GetHashCode(),
                modelId = ctr.id,
                Config = ctr
            };
        }

        public CarData SpawnCarDrivingGuests(int count)
        {
            var carData = NewCarData();
            
            var ggd = SpawnGuest(count);
            // The new group is added to groups before boarding the car, so the car lookups can
            // find it afterwards.
            carData.Enter(ggd);
            
            return carData;
        }

        public bool CheckIn(GuestGroupData ggd)
        {
            // Already checked in counts as success. Otherwise this fails without changes when no
            // room fits the group size.
            if (ggd.CheckedIn) return true;
            
            var gd = HotelData.GuestRoom.FindRoomForGuest(ggd.Size);
            if(gd == null) return false;

            // The group stores the current game-time ticks and room id before the room is told
            // about the group, and the group is saved only after both are updated.
            var now = TimeSystem.instance.Now.Ticks;
            ggd.OnCheckIn(now, gd.id);
            gd.OnCheckIn(ggd);
            
            SaveSystem.instance.SaveGuestGroup(ggd);

            return true;
        }

        public bool CheckOut(GuestGroupData ggd)
        {
            // Fails without changes if the group is not checked in or its room id no longer
            // resolves to a room.
            if (!ggd.CheckedIn) return false;
            
            var gd = HotelData.GuestRoom.FindGuestRoom(ggd.roomId);
            if(gd == null) return false;
            
            ggd.OnCheckOut();
            gd.OnCheckOut();
            
            SaveSystem.instance.DeleteGuestGroup(ggd);
            
            return true;
        }
        
        public GuestGroupData FindGroupByCar(int carId)
        {
            // Logs an error when no group holds this car.
            var data = groups.Find(gg => gg.HasCar && gg.carData.id == carId);
            if(data != null) return data;
            Dbg.Error($"该车没有使用者:{carId}");
            return null;
        }

        public CarData FindCarOfLocateId(int locateId)
        {
            foreach (var gg in groups)
            {
                if (gg.HasCar && gg.carData.locateId == locateId)
                    return gg.carData;
            }

            return null;
        }

        public void Save(bool forceDirty = true)
        {
            // Only checked-in groups are persisted, the groups first and then all of their guests,
            // with forceDirty passed through to both calls.
            var checkedInGuests = groups.Where(g => g.CheckedIn).ToArray();
            SaveSystem.instance.SaveManyData(checkedInGuests, forceDirty);
            SaveSystem.instance.SaveManyData(checkedInGuests.SelectMany(g => g.Guests), forceDirty);
        }
    }
}
