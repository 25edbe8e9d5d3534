/*
 * Localized bag item rows, each with a type plus an effect type and value. Both lookups return the
 * first matching row in FindAll order and throw when nothing matches, never returning null.
 */
using System;
using System.Linq;


namespace Config
{
  [Config(split = false, localized = true, preload = false)]
  public class ConfigBagItem : ConfigSource<ConfigBagItem, ConfigBagItem.Data>
  {


    [Serializable]
    public class Data : IConfigData
    {
      [UnityEngine.Header("id")]
      public int id;
      [UnityEngine.Header("名称")]
      public string name;
      [UnityEngine.Header("描述")]
      public string desc;
      [UnityEngine.Header("类型")]
      public PlayerItemType itemType;
      [UnityEngine.Header("资源")]
      public string res;
      [UnityEngine.Header("效果类型")]
      public int effectType;
      [UnityEngine.Header("效果值")]
      public float effectValue;

      public int GetId { get { return id; } }

      /// <summary>
      /// Used for logs, it shows only the id, name and type.
      /// </summary>
      public override string ToString()
      {
        return $"Id:{id},名称:{name},类型:{itemType}";
      }
    }

    public static Data FindOfType(PlayerItemType itemType)
    {
      var data = FindAll().FirstOrDefault(item => item.itemType == itemType);
      if (data == null)
        throw new Exception($"{nameof(ConfigItem)},FindOfTypeError:{itemType}");
      return data;
    }

    public static Data FindOfTypeAndEffect(PlayerItemType itemType,int effect)
    {
      // Both itemType and effectType must match, and the effect is compared as a raw int.
      var data =  FindAll().FirstOrDefault(item => item.itemType == itemType && item.effectType == effect);
      if (data == null) throw new Exception("ConfigItem,FindOfTypeAndEffect Error:"+itemType+","+effect);
      return data;
    }
  }
}
