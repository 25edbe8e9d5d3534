/*
 * Saved guest record kept in the hotel's array save data. The group link is stored only as groupId
 * and resolved on demand, and the guest config is looked up from model and cached.
 */
using System;
using Config;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Hotel, array = true)]
    [ES3Serializable]
    public class GuestData : SaveData<GuestData>
    {
        [ES3Serializable]
        public int id;

        [ES3Serializable]
        public int mood;

        [ES3Serializable]
        public int model;
        
        [ES3Serializable]
        public int groupId;

        [NonSerialized]
        [ES3NonSerializable]
        private readonly LazyData<GuestGroupData> _groupData = new LazyData<GuestGroupData>(i => HotelData.Guest.FindGroup(i));

        [NonSerialized]
        [ES3NonSerializable]
        private ConfigGuest.Data _config;

        [ES3NonSerializable]
        public GuestGroupData Group => _groupData.Get(groupId);

        [ES3NonSerializable]
        public ConfigGuest.Data Config
        {
            get => _config ?? (_config = ConfigGuest.FindOfId(model));
            set => _config = value;
        }

        public void SetGroup(GuestGroupData group)
        {
            // Stores only the id, and unlike SetMood it does not set IsDirty.
            groupId = group.id;
        }

        public void SetMood(int value)
        {
            mood = value;
            IsDirty = true;
        }

        public void OnDestroy()
        {
            groupId = 0;
            // Clearing the cached config makes the next Config read look it up again from model.
            Config = null;
        }

        public override int Id => id;
    }
}
