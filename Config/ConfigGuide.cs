/*
 * Localized guide text rows chained by nextId, where -1 ends the chain and ids below -1 mark guest
 * dialog lines; id -1 itself is not a guest dialog.
 */
using System;
using UnityEngine;


namespace Config
{
  [Config(split = false, localized = true, preload = false)]
  public class ConfigGuide:ConfigSource<ConfigGuide,ConfigGuide.Data>
  {
    [Serializable]
    public class Data:IConfigData
    {
      [Header("ID")]
      public int id;
      [Header("引导类型")]
      public GuideType type;
      [Header("下一条ID")]
      public int nextId;
      [Header("内容")]
      public string content;

      public int GetId { get { return id; } }
      public bool HasNext { get{ return nextId != -1; } }
      public bool IsGuestDialog { get { return id < -1; }}
    }
  }
}
