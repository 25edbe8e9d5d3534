/*
 * Holds the map rows, each with its star requirement, coin collection cap and map type. FindAllOf
 * filters the rows by map type.
 */
using Core;
using System.Linq;
using System;
using UnityEngine;
namespace Config
{
  /// <summary>
  ///     地图
  /// </summary>
  [Config(split = false, localized = true, preload = true)]
  public class ConfigMap : ConfigSource<ConfigMap, ConfigMap.Data>
  {
    [Serializable]
    public class Data : IConfigData
    {
      [Header("ID")]
      public int id;
      [Header("酒店名称")]
      public string hotelName;
      [Header("酒店描述")]
      public string hotelDesc;
      [Header("金币收集上限")]
      public float maxCollectCoin = 100f;
      [Header("需求星数")]
      public int openStar;
      [Header("温泉结束时间")]
      public int springEndTime;
      [Header("酒店类型")]
      public MapType mapType;
      public int GetId
      {
        get
        {
          return this.id;
        }
      }
      public bool IsActivity
      {
        get
        {
          return this.mapType == MapType.Activity;
        }
      }
      /// <summary>
      /// Work in Progress
      /// </summary>
      public bool WIP
      {
        get
        {
          // An openStar of -1 or lower flags a map that is not yet open, whatever its other fields
          // hold.
          return this.openStar <= -1;
        }
      }
    }
    public const int MaxStarLevel = 5;
    /// <summary>
    /// Builds a new array on each call, with the rows in FindAll order.
    /// </summary>
    public static ConfigMap.Data[] FindAllOf(MapType mt)
    {
      return (from c in ConfigMap.FindAll()
      where c.mapType == mt
      select c).ToArray<ConfigMap.Data>();
    }
  }
}
