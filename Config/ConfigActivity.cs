/*
 * Schedules weekly activities for each map, where the rows of one map form a cycle starting at the
 * map's first row. The row in effect is found by counting whole weeks since the Sunday on or
 * before that row's baseTime and stepping that many times through NextWeek, which wraps back to
 * the map's first row when the next id is missing. Each row holds three goal and prize pairs.
 */
using System;
using System.Globalization;
using UnityEngine;


namespace Config
{
  [Config(split = false, localized = false, preload = true)]
  public class ConfigActivity : ConfigSource<ConfigActivity, ConfigActivity.Data>
  {
    public const int MaxGoalCount = 3;

    public static Data FindOfMap(int mapId)
    {
      foreach (var cfg in FindAll())
      {
        if (cfg.mapId == mapId) return cfg;
      }
      return null;
    }

    public static (Data, int) FindOfTime(DateTime now, int mapId, bool error = true)
    {
      var config = FindOfMap(mapId);
      // FindOfMap returns null for an unknown map, and GetWeekOf reads config.baseTime, so an
      // unknown map counts as week 0 and is left to the error check.
      var weeks = config == null ? 0 : GetWeekOf(now, config);
      var weekIndex = weeks;
      for (; weeks > 0; weeks--)
      {
        config = NextWeek(config);
      }
      if (error && config == null)
        throw new Exception("没有符合条件的活动,请检查配置:" + now + "," + mapId);
      // The second value is the count of elapsed weeks, not a row id, and it can exceed the number
      // of rows once the cycle has wrapped.
      return (config, weekIndex);
    }

    public static int GetWeekOf(DateTime now, int mapId)
    {
      var config = FindOfMap(mapId);
      return config == null ? 0 : GetWeekOf(now, config);
    }

    public static int GetWeekOf(DateTime now, Data config)
    {
      DateTime baseDate;
      if (DateTime.TryParse(config.baseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out baseDate))
      {
        // Subtracting the day-of-week number moves back to that week's Sunday, since Sunday is 0;
        // for example, a Wednesday base moves back three days.
        var weekStart = baseDate.AddDays(-(int)baseDate.DayOfWeek);
        // Counts whole weeks from that Sunday: ten days later gives 10 / 7 = 1. Before the Sunday
        // the division truncates toward zero, so up to six days early still gives 0 and earlier
        // dates give negative values, which the callers' loops treat as no steps.
        return (now - weekStart).Days / 7;
      }
      return 0;
    }

    public static void MoveOver(DateTime now, Action<Data> onMove)
    {
      foreach (var map in ConfigMap.FindAll())
      {
        var first = FindOfMap(map.id);
        if (first == null) continue;

        var weeks = GetWeekOf(now, first);
        var week = first;
        // Calls onMove for the first row and then once per elapsed week, weeks + 1 rows in all; a
        // negative count calls nothing.
        for (; weeks >= 0; weeks--)
        {
          onMove?.Invoke(week);
          week = NextWeek(week);
          // Cycling back to the first row ends this map and moves on to the next one.
          if (ReferenceEquals(week, first)) break;
        }
      }
    }

    public static Data NextWeek(Data thisWeek)
    {
      if (thisWeek == null) return null;
      var next = FindOfId(thisWeek.id + 1, false);
      if (next == null) return FindOfMap(thisWeek.mapId);
      return next;
    }

    public static Data FindDefault()
    {
      return FindAll()[0];
    }

    [Serializable]
    public class Data : IConfigData
    {
        [UnityEngine.Header("ID")]
        public int id;

        [UnityEngine.Header("地图")]
        public int mapId;

        [UnityEngine.Header("基准时间")]
        public string baseTime;

        [UnityEngine.Header("开始时间")]
        public string startTime;

        [UnityEngine.Header("持续时间")]
        public string endTime;

        [UnityEngine.Header("达成目标1")]
        public double goal1;
        [UnityEngine.Header("达成奖励1")]
        public string prize1;
        [UnityEngine.Header("达成目标2")]
        public double goal2;
        [UnityEngine.Header("达成奖励2")]
        public string prize2;
        [UnityEngine.Header("达成目标3")]
        public double goal3;
        [UnityEngine.Header("达成奖励3")]
        public string prize3;

        [NonSerialized]
        private PlayerItem _prize1;
        [NonSerialized]
        private PlayerItem _prize2;
        [NonSerialized]
        private PlayerItem _prize3;

        public int GetId { get { return id; } }

        public PlayerItem Prize1 { get { return _prize1 ?? (_prize1 = PlayerItem.Parse(prize1)); } }
        public PlayerItem Prize2 { get { return _prize2 ?? (_prize2 = PlayerItem.Parse(prize2)); } }
        public PlayerItem Prize3 { get { return _prize3 ?? (_prize3 = PlayerItem.Parse(prize3)); } }

        /// <summary>
        /// Parsed from the string on every read rather than cached like the prizes, so a malformed
        /// string throws FormatException here.
        /// </summary>
        public TimeSpan StartTime { get { return TimeSpan.Parse(startTime); } }
        public TimeSpan EndTime { get { return TimeSpan.Parse(endTime); } }


        public double MaxGoal { get { return goal3; } }

        /// <summary>
        /// The index is 1-based; anything outside 1 to 3 gives (0, null).
        /// </summary>
        public (double, PlayerItem) GetGoalOfIndex(int index)
        {
            if (index == 1) return (goal1, Prize1);
            if (index == 2) return (goal2, Prize2);
            if (index == 3) return (goal3, Prize3);
            return (0, null);
        }

        /// <summary>
        /// 假设金钱总数为:totalEarn
        /// </summary>
        /// <returns>首个目标额大于金钱数的目标索引,不存在返回-1</returns>
        public int GetCurrGoalIndex(double totalEarn)
        {
            // Example with goals 100, 500 and 1000: a totalEarn of 500 passes the first two
            // because an equal goal does not count, and returns 3; 1000 or more returns -1.
            for (var i = 1; i <= MaxGoalCount; i++)
            {
                if (GetGoalOfIndex(i).Item1 > totalEarn)
                {
                    return i;
                }
            }
            return -1;
        }

        public DateTime GetBaseDateTime
        {
            // Read and written in invariant culture, so the device locale does not change the date.
            get { return DateTime.Parse(baseTime, CultureInfo.InvariantCulture); }
            set { baseTime = value.ToString(CultureInfo.InvariantCulture); }
        }
    }
  }
}
