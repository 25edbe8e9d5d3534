/*
 * Saved ad slot whose config is looked up by id on first use and then cached. Id 0 yields zero
 * flow and type without any lookup.
 */
using System;
using Config;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    public class AdsData : IData
    {
        [ES3Serializable]
        public int id;
        
        private ConfigAd.Data _config;
        public ConfigAd.Data Config
        {
            get => _config ?? (_config = ConfigAd.FindOfId(id));
            set => _config = value;
        }
        
        public int Id => id;
        
        public float GetFlow => id != 0 ? Config.flow : 0;
        public AdType AdType => id != 0 ? Config.type : 0;
    }
}
