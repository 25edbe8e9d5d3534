/*
 * Non-localized guest rows mapping an id to two model strings, with no lookups of their own.
 */
using System;


namespace Config
{
  [Config(split = false, localized = false, preload = false)]
  public class ConfigGuest:ConfigSource<ConfigGuest,ConfigGuest.Data>
  {
    [Serializable]
    public class Data:IConfigData
    {
      [UnityEngine.Header("id")]
      public int id;
      [UnityEngine.Header("模型1")]
      public string model1;
      [UnityEngine.Header("模型2")]
      public string model2;
      public int GetId { get { return id; }}
    }
  }
}
