/*
 * Non-localized car rows that map an id to a model string, with no lookups of their own.
 */
using System;


namespace Config
{
  [Config(split = false, localized = false, preload = false)]
  public class ConfigCar:ConfigSource<ConfigCar,ConfigCar.Data>
  {
    [Serializable]
    public class Data:IConfigData
    {
      [UnityEngine.Header("id")]
      public int id;
      [UnityEngine.Header("模型")]
      public string model;
      public int GetId { get { return id; }}
    }
  }
}
