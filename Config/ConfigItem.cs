/*
 * Holds item rows that link into upgrade chains through nextLevelId, where each row is one level
 * of an item. Data walks a chain forward with Next and FindOfId, and backward by scanning FindAll
 * for the row whose nextLevelId points at it. The previous row and the last row of a chain are
 * looked up once per row and kept in private fields. CalcLevelUpCost sums upgrade prices along the
 * chain up to a target level. The static finders pick rows by type, level or successor id.
 */
using Core;
using System;
using System.Linq;
using UnityEngine;
namespace Config
{
  /// <summary>
  ///     物品表
  /// </summary>
  [Config(split = true, localized = true, preload = false)]
  public class ConfigItem : ConfigSource<ConfigItem, ConfigItem.Data>
  {
    [Serializable]
    public class Data : IConfigData
    {
      [Header("id")]
      public int id;
      [Header("地图")]
      public int mapId;
      [Header("名称")]
      public string name;
      [Header("描述")]
      public string desc;
      [Header("分类")]
      public int genre;
      [Header("道具类型")]
      public ItemType itemType;
      [Header("路径")]
      public string path;
      /// <summary>
      /// 等级
      /// </summary>
      [Header("等级")]
      public int level;
      [Header("下一等级id")]
      public int nextLevelId;
      [Header("升级价格")]
      public float levelUpCost;
      [Header("货币类型")]
      public PlayerItemType costType = PlayerItemType.Coin;
      [Header("增益类型")]
      public GainType gainType;
      [Header("收益")]
      public float gain;
      [Header("耗电")]
      public int powerCost;
      public int GetId
      {
        get
        {
          return this.id;
        }
      }
      public bool HasNextLevel
      {
        get
        {
          // A nextLevelId of 0 marks the last row of a chain.
          return this.nextLevelId != 0;
        }
      }
      public bool Unlocked
      {
        get
        {
          // Level 0 means not unlocked, and Prev also stops at level 0.
          return this.level > 0;
        }
      }
      /// <summary>
      /// Takes the first two digits of ids longer than six digits and the first digit otherwise.
      /// For example, 1203001 has seven digits, so it gives "12" and RoomType 12, while 301001 has
      /// six digits, so it gives "3".
      /// </summary>
      public RoomType Id2RoomType()
      {
        string idText = this.id.ToString();
        string roomTypeText;
        if (idText.Length > 6)
        {
          roomTypeText = idText.Substring(0, 2);
        }
        else
        {
          roomTypeText = idText[0].ToString();
        }
        return (RoomType)int.Parse(roomTypeText);
      }
      public ConfigItem.Data Next()
      {
        if (this.HasNextLevel)
        {
          return ConfigItem.FindOfId(this.nextLevelId);
        }
        return null;
      }
      private ConfigItem.Data _prevLevelData;
      public ConfigItem.Data PrevLevel
      {
        get
        {
          // The ?? only keeps a non-null result, so the first row of a chain repeats the FindAll
          // scan on every access.
          return this._prevLevelData ?? (this._prevLevelData = this.Prev());
        }
      }
      /// <summary>
      /// Scans every row in FindAll order and returns the first one whose nextLevelId equals this
      /// id. Rows at level 0 return null without scanning.
      /// </summary>
      private ConfigItem.Data Prev()
      {
        if (this.level == 0)
        {
          return null;
        }
        foreach (ConfigItem.Data data in ConfigItem.FindAll())
        {
          if (data.nextLevelId == this.id)
          {
            return data;
          }
        }
        return null;
      }
      /// <summary>
      /// Recurses through PrevLevel until it finds no predecessor, so the result is the head of the
      /// chain or the first level-0 row met on the way back.
      /// </summary>
      public ConfigItem.Data StartLevel()
      {
        ConfigItem.Data prevLevel = this.PrevLevel;
        if (prevLevel == null)
        {
          return this;
        }
        return prevLevel.StartLevel();
      }
      public bool IsMaxLevel
      {
        get
        {
          return !this.HasNextLevel;
        }
      }
      /// <summary>
      /// Adds the levelUpCost of each row, starting at this one, while that row's level is below
      /// the target. A target of -1 means the level of the chain's last row. For example, with
      /// levels 1, 2 and 3 costing 10, 20 and 0, starting at level 1 adds 10 and then 20, stops at
      /// level 3, and returns 30. The loop also stops after 1000 steps, which bounds a chain that
      /// loops back on itself.
      /// </summary>
      public float CalcLevelUpCost(int targetLevel = -1)
      {
        float cost = 0f;
        ConfigItem.Data data = this;
        targetLevel = ((targetLevel != -1) ? targetLevel : this.GetMaxLevel.level);
        int steps = 0;
        while (data != null && data.level < targetLevel && steps < 1000)
        {
          cost += data.levelUpCost;
          data = data.Next();
          steps++;
        }
        return cost;
      }
      private ConfigItem.Data _maxLevel;
      /// <summary>
      /// Follows nextLevelId until it reaches a row with no successor. It returns null if a linked
      /// id is not found, and it stops on reaching this row again. After 999 hops it logs this
      /// item's id and returns the row it reached.
      /// </summary>
      private ConfigItem.Data FindMaxLevel()
      {
        if (this.IsMaxLevel)
        {
          return this;
        }
        int hopsLeft = 999;
        ConfigItem.Data data = ConfigItem.FindOfId(this.nextLevelId, false);
        while (data != null && data.HasNextLevel && data != this)
        {
          data = ConfigItem.FindOfId(data.nextLevelId, false);
          hopsLeft--;
          if (hopsLeft <= 0)
          {
            Debug.LogError(string.Format("检查道具配置表等级:{0}", this.id));
            return data;
          }
        }
        return data;
      }
      public ConfigItem.Data GetMaxLevel
      {
        get
        {
          return this._maxLevel ?? (this._maxLevel = this.FindMaxLevel());
        }
      }
      public override string ToString()
      {
        return string.Format("Id:{0},名称:{1},类型:{2},等级:{3},资源:{4}", new object[]
        {
          this.id.ToString(),
          this.name,
          this.itemType,
          this.level.ToString(),
          this.path
        });
      }
    }
    /// <summary>
    /// Returns the first row in FindAll order that matches both the type and the level, and throws
    /// if no row matches.
    /// </summary>
    public static ConfigItem.Data FindOfTypeAndLevel(ItemType itemType, int level)
    {
      ConfigItem.Data data = (from item in ConfigItem.FindAll()
      where item.itemType == itemType && item.level == level
      select item).FirstOrDefault<ConfigItem.Data>();
      if (data == null)
      {
        throw new Exception(string.Format("{0} FindOfTypeAndLevel Error:{1}", typeof(ConfigItem).Name, itemType));
      }
      return data;
    }
    /// <summary>
    /// Returns the first row of that type in FindAll order, which may be any level, and throws if
    /// there is none.
    /// </summary>
    public static ConfigItem.Data FindOfType(ItemType itemType)
    {
      ConfigItem.Data data = (from item in ConfigItem.FindAll()
      where item.itemType == itemType
      select item).FirstOrDefault<ConfigItem.Data>();
      if (data == null)
      {
        throw new Exception(string.Format("{0} FindOfType Error:{1}", typeof(ConfigItem).Name, itemType));
      }
      return data;
    }
    /// <summary>
    /// Returns null when the id is unknown, when its chain ends, or when the row names itself as
    /// its successor. The self check keeps the recursion in ItemLevelUpQuestTarget.IsIdMatched from
    /// revisiting the same id.
    /// </summary>
    public static ConfigItem.Data FindNextLevel(int id)
    {
      ConfigItem.Data data = ConfigItem.FindOfId(id, false);
      if (data == null)
      {
        return null;
      }
      if (!data.HasNextLevel)
      {
        return null;
      }
      if (data.nextLevelId == id)
      {
        return null;
      }
      return ConfigItem.FindOfId(data.nextLevelId, false);
    }
  }
}
