/*
 * Non-localized action rows giving a map, weight, cooldown and duration for each action type, with
 * FindAction looking one up by its ActionType.
 */
using System;

namespace Config
{
  [Config(split = false, localized = false, preload = false)]
  public class ConfigAction : ConfigSource<ConfigAction, ConfigAction.Data>
  {
    [Serializable]
    public class Data : IConfigData
    {
        [UnityEngine.Header("Id")]
        public int id;
        [UnityEngine.Header("名称")]
        public string name;
        [UnityEngine.Header("地图")]
        public int mapId;
        [UnityEngine.Header("权重")]
        public int weight;
        [UnityEngine.Header("冷却")]
        public int cd;
        [UnityEngine.Header("行为")]
        public ActionType actionId;
        [UnityEngine.Header("时长")]
        public int timeLength;

        public int GetId { get { return id; } }
    }

    /// <summary>
    /// Scans all rows in order and returns the first whose actionId matches; a missing action
    /// throws rather than returning null.
    /// </summary>
    public static Data FindAction(ActionType actionId)
    {
      foreach (var cfg in FindAll())
      {
        if(cfg.actionId == actionId) return cfg;
      }
      throw new Exception("ActionNotFound:"+actionId);
    }
  }
}
