/*
 * Daily check-in rows, each pairing a day number with a reward string that is parsed into a
 * PlayerItem on first read.
 */
using System;
using System.Linq;


namespace Config
{
  [Config(split = false, localized = false, preload = false)]
  public class ConfigCheckIn:ConfigSource<ConfigCheckIn,ConfigCheckIn.Data>
  {
    private static int _lastDayIndex = -1;
    [Serializable]
    public class Data:IConfigData
    {
      [UnityEngine.Header("ID")]
      public int id;
      [UnityEngine.Header("天数")]
      public int day;
      [UnityEngine.Header("奖励")]
      public string reward;

      [NonSerialized]
      private PlayerItem _rewardData;
      public int GetId { get { return id; } }

      public PlayerItem Reward { get { return _rewardData ?? (_rewardData = PlayerItem.Parse(reward)); } }
    }

    public static Data FindOfDay(int day)
    {
      var datas = FindAll();
      var last = datas.Last();
      // Any day at or past the last row's day gets the last row. For example, with a last row for
      // day 6, days 6, 7 and 30 all return it. Earlier days need an exact match or they throw.
      if (day >= last.day) return last;

      foreach (var data in datas)
      {
        if (data.day == day) return data;
      }
      throw new Exception("FindOfDay: " + day);
    }

    /// <summary>
    /// 返回最后一天的有效索引从0开始
    /// </summary>
    public static int LastDayIndex()
    {
      // -1 marks the value as not yet computed; the last row's day is read once and kept in a
      // static field.
      if (_lastDayIndex == -1)
        _lastDayIndex = FindAll().Last().day;
      return _lastDayIndex;
    }
  }
}
