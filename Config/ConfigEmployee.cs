/*
 * Localized employee rows, stored one file per id, each tied to a map, a scene and a numbered slot
 * within a job. Lookups scan every row, matching either map and scene for a room, or map, job and
 * number for a single hire.
 */
using System;
using System.Collections.Generic;


namespace Config
{
  [Config(split = true, localized = true, preload = false)]
  public class ConfigEmployee:ConfigSource<ConfigEmployee,ConfigEmployee.Data>
  {
    [Serializable]
    public class Data:IConfigData
    {
      [UnityEngine.Header("Id")]
      public int id;
      [UnityEngine.Header("名称")]
      public string name;
      [UnityEngine.Header("职业")]
      public JobType job;
      [UnityEngine.Header("地图")]
      public int map;
      [UnityEngine.Header("场景Id")]
      public int scene;
      [UnityEngine.Header("编号")]
      public int number;
      [UnityEngine.Header("招聘费")]
      public float hireCost;
      [UnityEngine.Header("日工资")]
      public float salary;
      [UnityEngine.Header("接待人数")]
      public int serve;
      [UnityEngine.Header("资源")]
      public string path;

      public int GetId { get { return id; } }

      public override string ToString()
      {
        return $"Id:{id},Name:{name},Job:{job}";
      }
    }


    /// <summary>
    /// 返回房间对应的雇员配置
    /// </summary>
    public static List<Data> FindOfRoom(int hotelId,int roomId)
    {
      // Rows come back in FindAll order, and an unmatched room gives an empty list rather than
      // null.
      var list = new List<Data>();
      foreach (var data in FindAll())
      {
        if(data.map == hotelId && data.scene == roomId) list.Add(data);
      }
      return list;
    }

    /// <summary>
    /// 查找某房间对应的其中一个雇员配置(列表的第一个雇员配置)
    /// </summary>
    public static Data FindSampleOfRoom(int hotelId,int roomId,bool err=true)
    {
      var list = FindOfRoom(hotelId, roomId);
      // The sample is the first row of that list; with err set to false, a missing room returns
      // null instead of throwing.
      if (list.Count > 0) return list[0];

      if (err) throw new Exception($"房间雇员配置未找到:地图:{hotelId}:房间:{roomId}");
      return null;
    }

    public static Data Find(int map,JobType job,int num)
    {
      foreach (var cfg in FindAll())
      {
        if(cfg.map == map && cfg.job == job && cfg.number == num) return cfg;
      }
      // The message lists the map and job but not num.
      throw new Exception($"{typeof(ConfigEmployee)} Find missing:{map}:{job}");
    }
  }
}
