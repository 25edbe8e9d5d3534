/*
 * Localized ad rows, stored one file per id, with lookups by id and by ad type.
 */
using System;
using Core;
using UnityEngine.Serialization;


namespace Config
{
  [Config(split = true, localized = true, preload = false)]
  public class ConfigAd:ConfigSource<ConfigAd,ConfigAd.Data>
  {
    [Serializable]
    public class Data:IConfigData
    {
      [UnityEngine.Header("ID")]
      public int id;

      [UnityEngine.Header("名称")]
      public string name;

      [UnityEngine.Header("描述")]
      public string desc;

      [UnityEngine.Header("类型")]
      public AdType type;

      [UnityEngine.Header("流量")]
      public float flow;

      [UnityEngine.Header("花费")]
      public float price;

      [UnityEngine.Header("每小时花费")]
      public float hourCost;

      public int GetId { get { return id; } }
    }

    public static Data FindOfId(int id)
    {
      return FindOfId<ConfigAd>(id);
    }

    /// <summary>
    /// 根据类型查找广告配置
    /// </summary>
    public static Data FindOfType(AdType type)
    {
      // Returns the first row of that type in FindAll order, or null, so later rows sharing a type
      // are never returned.
      foreach (var cfg in FindAll())
      {
        if(cfg.type == type) return cfg;
      }
      return null;
    }
  }
}
