/*
 * Holds a single row of global game settings. GetId always returns 0, so Config loads row 0
 * through ConfigDb once and keeps it in a static field for later reads.
 */
using System;
using UnityEngine;


namespace Config
{
  [Config(split = false, localized = false, preload = true)]
  public class ConfigGame:ConfigSource<ConfigGame,ConfigGame.Data>
  {
    [Serializable]
    public class Data:IConfigData
    {
      [Header("开始关卡")]
      public int startStageId = 1;
      [Header("睡觉时间")]
      public int sleepTime;
      [Header("退房时间")]
      public int checkOutTime = 110000;
      [Header("起床时间")]
      public int getUpTime = 63000;

      [Header("客人循环时间")]
      public float guestLoopTime = 600;

      [Header("客人等待时间")]
      public float guestWaitTime = 40;

      [Header("温泉圈数")]
      public int springRounds = 100;

      [Header("客人出现时间开始")]
      public int guestTime1;

      [Header("客人出现时间结束")]
      public int guestTime2;

      [Header("赞助人间隔时间")]
      public float sponsorTime = 300;

      [Header("赞助人奖励权重")]
      public MinMaxWeight[] sponsorWeight;

      [Header("客服邮箱")]
      public string email = "helphotel@studio.example";

      public int GetId { get { return 0; } }

      /// <summary>
      /// Passes the sponsorWeight entries to RandomWeight and returns the MinMaxWeight it picks;
      /// that entry's Random then draws a value between its min and max.
      /// </summary>
      public MinMaxWeight GetSponsorPrize()
      {
        return RandomWeight(sponsorWeight);
      }
    }

    private static Data _config;
    public static Data Config
    {
      get { return _config ?? (_config = ConfigDb.Find<ConfigGame, Data>(0)); }
    }
  }
}
