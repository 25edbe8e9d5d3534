/*
 * Holds school training-slot rows, and counts how many slots need no unlock.
 */
using Core;
using System;
using UnityEngine;
namespace Config
{
  /// <summary>
  ///     学校
  /// </summary>
  [Config(split = false, localized = false, preload = false)]
  public class ConfigSchool : ConfigSource<ConfigSchool, ConfigSchool.Data>
  {
    [Serializable]
    public class Data : IConfigData
    {
      [Header("id")]
      public int id;
      [Header("坑位解锁条件类型")]
      public SchoolUnlockType unlockType;
      [Header("解锁所需值")]
      public float unlockValue;
      [Header("培训基础时间")]
      public float trainingTime;
      [Header("培训加成")]
      public int trainingImprove;
      public int GetId
      {
        get
        {
          return this.id;
        }
      }
    }

    /// <summary>
    /// Counts the rows whose unlockType is the enum's zero value; an empty table gives 0.
    /// </summary>
    public static int DefaultSlotsCount()
    {
        int r = 0;
        foreach (var c in FindAll())
        {
            if (c.unlockType == 0)
            {
                r++;
            }
        }

        return r;
    }
  }
}
