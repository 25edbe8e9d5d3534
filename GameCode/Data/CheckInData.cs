/*
 * Single saved check-in record: the count of claimed days and the ticks of the last claim day's
 * midnight. CanCheckIn gates a claim; CheckIn advances the day, saves, then grants that day's
 * reward.
 */
using System;
using Config;
using UnityEngine;

namespace GameCode.Data {
    // 签到信息
    [SaveData(path = SaveDataPath.Player, array = false)]
    [ES3Serializable]
    [Serializable]
    public class CheckInData : SingleSaveData<CheckInData> {
        [ES3Serializable]
        public int day;

        [ES3Serializable]
        public long lastCheckInTime;

        const int NextDayHour = 0;
        const int MaxDays = int.MaxValue;

        public bool CanCheckIn() {
            if (day == 0) {
                // 还没开始签到
                return true;
            }

            if (day >= MaxDays) {
                return false;
            }
            
            if (lastCheckInTime == 0) {
                return true;
            }

            return lastCheckInTime.IsMoreThan1Day();
        }

        public PlayerItem CheckIn(float x = 1) {
            day = Mathf.Min(MaxDays, day+ 1);

            DateTime date = Game.GetServerDateTime();
            // Truncated to midnight of the server date, so the stored time is the start of the
            // claim day rather than the exact claim moment.
            lastCheckInTime = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0).Ticks;
            this.Save(true);

            return CheckInReward(day, x);
        }

        PlayerItem CheckInReward(int dayIndex, float x = 1) {
            var ci = ConfigCheckIn.FindOfDay(dayIndex);
            PlayerItem rv;
            // Scaled rewards are copied first so the config's shared reward keeps its amount; with
            // x at or below 1 the config object itself is granted and returned.
            if (x > 1) {
                rv = ci.Reward.Copy();
                rv.AmountX(x);
            } else {
                rv = ci.Reward;
            }
            DataHelper.AddPlayerItems(new[] { rv });
            return rv;
        }
    }
}
