/*
 * Holds quest rows whose requirement and reward are stored as JSON strings. The requirement is
 * parsed on first use into a target type that the caller chooses, such as the classes in
 * QuestTarget.cs. The reward is parsed both as a single PlayerItem and as an array. Each parsed
 * result is kept in a private field.
 */
using Core;
using System;
using System.Linq;
using UnityEngine;
namespace Config
{
  /// <summary>
  ///     任务
  /// </summary>
  [Config(split = true, localized = true, preload = false)]
  public class ConfigQuest : ConfigSource<ConfigQuest, ConfigQuest.Data>
  {
    [Serializable]
    public class Data : IConfigData
    {
      [Header("ID")]
      public int id;
      [Header("地图")]
      public int hotelId;
      [Header("名称")]
      public string name;
      [Header("描述")]
      public string desc;
      [Header("优先级")]
      public int priority;
      [Header("种类")]
      public QuestCategory category;
      [Header("类型")]
      public QuestType type;
      [Header("要求")]
      public string target;
      [Header("奖励")]
      public string reward;
      public int GetId
      {
        get
        {
          return this.id;
        }
      }
      public bool Hide
      {
        get
        {
          // A negative id marks a quest as hidden.
          return this.id < 0;
        }
      }
      private object _targetObject;
      /// <summary>
      /// Whatever T the first successful call uses is the object that gets cached, so a later call
      /// with a different T throws InvalidCastException. When parsing fails, the text and the
      /// exception are logged, null is returned, and the next call tries again.
      /// </summary>
      public T GetTarget<T>() where T : class
      {
        if (this._targetObject == null)
        {
          try
          {
            this._targetObject = JsonUtility.FromJson<T>(this.target);
          }
          catch (Exception e)
          {
            Dbg.ErrorT(this, this.target);
            Dbg.ErrorT(this, e);
          }
        }
        return (T)this._targetObject;
      }
      [NonSerialized]
      private PlayerItem _rewardData;
      public PlayerItem Reward
      {
        get
        {
          // PlayerItem.Parse returns null on bad JSON, so a failed parse is attempted again on
          // each access.
          return this._rewardData ?? (this._rewardData = PlayerItem.Parse(this.reward));
        }
      }
      [NonSerialized]
      private PlayerItem[] _items;
      public PlayerItem[] Items
      {
        get
        {
          // This reads the same reward string as Reward, but as an array. A parse error returns
          // null and is attempted again on the next access.
          return this._items ?? (this._items = PlayerItem.ParseArray(this.reward));
        }
      }
    }
    /// <summary>
    /// A null category returns every quest of the hotel. Otherwise both the hotel and the category
    /// must match.
    /// </summary>
    public static ConfigQuest.Data[] FindOfHotel(int hotelId, QuestCategory? category = null)
    {
      if (category == null)
      {
        return (from d in ConfigQuest.FindAll()
        where d.hotelId == hotelId
        select d).ToArray<ConfigQuest.Data>();
      }
      return (from d in ConfigQuest.FindAll()
      where d.hotelId == hotelId && category == d.category
      select d).ToArray<ConfigQuest.Data>();
    }
  }
}
