/*
 * Saved guest group holding its guest list, an optional car, a room id and the check-in time as
 * ticks. It also applies the checkout and length-of-stay rules against the game clock. The room is
 * resolved lazily from roomId, where 0 means not checked in. OnCheckIn and OnCheckOut change the
 * saved fields and mark the object dirty, and OnLoad re-links the loaded car to the group.
 */
using System;
using System.Collections.Generic;
using Config;
using Core;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Hotel, array = true)]
    [ES3Serializable]
    public class GuestGroupData : SaveData<GuestGroupData>
    {
        [ES3Serializable]
        public int id;

        [ES3Serializable]
        public CarData carData;

        [ES3Serializable]
        public int roomId;

        [ES3Serializable]
        public long checkInTime;

        public TimeSpan CheckInTimeSpan => new TimeSpan(checkInTime);

        public override int Id => id;

        /// <summary>
        /// Null after the parameterless constructor until InitGuestList runs. Size and Leader need
        /// it set, but Empty accepts null.
        /// </summary>
        public List<GuestData> Guests { get; private set; }

        public GuestData Leader => Size > 0 ? Guests[0] : null;

        public int Size => Guests.Count;

        public bool Empty => Guests == null || Size <= 0;

        /// <summary>
        /// Returns null for roomId 0 without calling FindGuestRoom.
        /// </summary>
        private readonly LazyDataDefault<GuestRoomData> _roomData;

        public GuestRoomData Room => _roomData.Get(roomId);

        public bool CheckedIn => roomId != 0;
        
        
        public GuestGroupData()
        {
            _roomData = new LazyDataDefault<GuestRoomData>((int id) => HotelData.GuestRoom.FindGuestRoom(id));
        }

        public void InitGuestList(IEnumerable<GuestData> guests)
        {
            // 兼容默认构造函数初始化
            Guests = guests == null ? new List<GuestData>(2) : new List<GuestData>(guests);
        }

        public GuestGroupData(int count)
        {
            Guests = new List<GuestData>(count);
            _roomData = new LazyDataDefault<GuestRoomData>((int id) => HotelData.GuestRoom.FindGuestRoom(id));
        }

        public bool HasCar => carData != null && carData.id != 0;

        public bool IsTime2CheckOut()
        {
            var checkInTime = CheckInTimeSpan;
            var now = TimeSystem.instance.Now;
            var outTime = Tools.ToTimeSpan(ConfigGame.Config.checkOutTime);
            // True once Tools.DropDays(now) passes the configured checkout time on a later day
            // than check-in. A group that checked in earlier the same day is never due.
            if (Tools.DropDays(now) > outTime && now.Days > checkInTime.Days)
            {
                return true;
            }
            return false;
        }

        public int CalcCheckedInDays()
        {
            var checkInTime = CheckInTimeSpan;
            var now = TimeSystem.instance.Now;
            var duration = now - checkInTime;
            var days = duration.Days;
            var stayOneMoreDay = Tools.ToTimeSpan(ConfigGame.Config.guestTime2);
            // Counts whole elapsed days, plus one when the check-in time of day is later than
            // guestTime2. Example: a check-in at 22:00 two days and 5 hours ago, with guestTime2
            // at 20:00, gives 3.
            if (new TimeSpan(0, checkInTime.Hours, checkInTime.Minutes, checkInTime.Seconds) > stayOneMoreDay)
            {
                days++;
            }
            return days;
        }

        public void OnDestroy()
        {
            carData?.OnDestroy();
            carData = null;
            Guests.Clear();
            roomId = 0;
        }

        public void OnCheckIn(long time, int rid)
        {
            checkInTime = time;
            roomId = rid;

            IsDirty = true;
        }

        public void OnCheckOut()
        {
            checkInTime = 0;
            roomId = 0;
            IsDirty = true;
        }

        public override string ToString()
        {
            return string.Format("客人组数据,Id:{0},房间:{1}", id, roomId);
        }
        
        public override void OnLoad()
        {
            base.OnLoad();
            // The car's group reference is not saved, so it is restored here after loading.
            carData?.Enter(this);
        }
    }
}
