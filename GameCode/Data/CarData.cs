/*
 * Saved car whose model config is fetched lazily and cached, and which is linked at runtime to the
 * guest group it carries.
 */
using System;
using Config;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    public class CarData : IData
    {
        [ES3Serializable]
        public int id;
        
        [ES3Serializable]
        public int modelId;
        
        [ES3Serializable]
        public int locateId;

        [NonSerialized]
        [ES3NonSerializable]
        private ConfigCar.Data _config;
        
        [NonSerialized]
        [ES3NonSerializable]
        private GuestGroupData _groupData;

        [ES3NonSerializable]
        public ConfigCar.Data Config
        {
            get => _config ?? (_config = ConfigCar.FindOfId(modelId));
            set => _config = value;
        }
        
        [ES3NonSerializable]
        public GuestGroupData GroupData => _groupData;

        /// <summary>
        /// Links both ways so that the group's HasCar and this car's GroupData agree.
        /// </summary>
        public void Enter(GuestGroupData guestGroupData)
        {
            _groupData = guestGroupData;
            guestGroupData.carData = this;
        }

        /// <summary>
        /// Zeroing id makes the owning group's HasCar report false even before that group clears
        /// its carData.
        /// </summary>
        public void OnDestroy()
        {
            id = 0;
            _groupData = null;
        }

        public int Id => id;
    }
}
