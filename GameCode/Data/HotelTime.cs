/*
 * Saves the hotel's game clock and the last server time, and turns the gap since then into capped
 * offline time. Before each save the current server time is stamped, unless RecordRealTime is off.
 * On the next run CalcOfflineTime measures the gap from that stamp, limited by the configured
 * maximum offline hours and a skill factor. Load falls back to the values held in HotelData when
 * this record has no save of its own.
 */
using System;
using Config;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Hotel)]
    [ES3Serializable]
    public class HotelTime : SingleSaveData<HotelTime>
    {
        [ES3Serializable]
        public float gameTime;

        [ES3Serializable]
        public long realTime;

        /// <summary>
        /// realTime and the server time are both read as DateTime ticks, so their difference is the
        /// time spent away.
        /// </summary>
        public TimeSpan OfflineTime => new DateTime(Game.GetServerTime()) - new DateTime(realTime);

        public bool RecordRealTime { private get; set; } = true;

        public override void OnBeforeSave()
        {
            RecordOfflineTime();
        }

        public static HotelTime Load()
        {
            if (!Exist())
            {
                Data.gameTime = HotelData.Data.gameTime;
                Data.realTime = HotelData.Data.realTime;
            }

            return Data;
        }

        public bool HasRealTime()
        {
            return realTime != 0;
        }

        public void SetGameTime(float time)
        {
            gameTime = time;
            IsDirty = true;
        }

        public void SetRealTime(long time)
        {
            realTime = time;
            IsDirty = true;
        }

        public void RecordOfflineTime()
        {
            if (RecordRealTime)
            {
                SetRealTime(Game.GetServerTime());
            }
        }

        /// <summary>
        /// The configured hours are multiplied by the AddOfflineTime skill factor when that skill
        /// exists. For example, 8 h × 1.5 gives 12 h.
        /// </summary>
        public static float CalcMaxOfflineHour()
        {
            var maxOfflineHour = ConfigVariable.MaxOfflineHours();
            var hydro   = Deployer.instance.GetSkillOp(SkillType.AddOfflineTime);
            if (hydro != null)
            {
                var factor = hydro.GetSkillValue(SkillType.AddOfflineTime);
                maxOfflineHour *= factor;
            }

            return maxOfflineHour;
        }

        public double RealOfflineDays()
        {
            // Example: 36 h away with a 24 h cap gives min(1.5, 1.0) = 1 day.
            var days         = OfflineTime.TotalSeconds / 3600 / 24d;
            var maxOfflineHours = CalcMaxOfflineHour();
            var totalHours = Math.Min(days, maxOfflineHours / 24d);
            return totalHours;
        }

        public TimeSpan CalcOfflineTime()
        {
            // With no stamp there is no offline time, rather than the time elapsed since year one.
            if (!HasRealTime())
                return new TimeSpan();

            var days = RealOfflineDays();
            if (days <= 0)
            {
                return new TimeSpan();
            }
            // Days are turned back into whole seconds, e.g. 1 day gives 86400 s.
            var span = new TimeSpan(0, 0, (int)(days * 24 * 3600));
            return span;
        }
    }
}
