/*
 * Describes a reward or cost item by type, amount and id, parsed from JSON with JsonUtility. The
 * extension methods sort types into bag items and price items. AmountX uses them to scale only
 * those kinds, and only once per instance.
 */
using System;
using Core;
using UnityEngine;
namespace Config
{
  public static class PlayerItemUtility
  {
    public static bool IsBagItemType(this PlayerItemType type)
    {
      // Type 0 and values from 100000 to 199999 inclusive count as bag items.
      return type == 0 || ((int)type >= 100000 && (int)type <= 199999);
    }
    public static bool IsPriceType(this PlayerItemType type)
    {
      return type == PlayerItemType.Gems || type == PlayerItemType.Coin || type == PlayerItemType.Dollar;
    }
  }
  /// <summary>
  /// 玩家道具
  /// </summary>
  [Serializable]
  public class PlayerItem
  {
    /// <summary>
    ///Type类型
    /// </summary>
    public PlayerItemType type;
    /// <summary>
    ///数量，或者等级
    /// </summary>
    public float num;
    /// <summary>
    /// id，背包物品等
    /// </summary>
    public int id;
    /// <summary>
    /// 是否已经被数量化
    /// </summary>
    private int _amounted;


    /// <summary>
    /// The copy does not carry _amounted, so it can be scaled again.
    /// </summary>
    public PlayerItem Copy()
    {
      return new PlayerItem
      {
        type = this.type,
        num = this.num,
        id = this.id,
      };
    }


    public bool IsBagItem()
    {
      return this.type.IsBagItemType();
    }

    public bool IsPriceItem()
    {
      return this.type.IsPriceType();
    }

    /// <summary>
    /// Scales num only for price or bag items, and only once per instance. For example, num 5 with
    /// x 2 becomes 10, and a second call leaves it at 10.
    /// </summary>
    public void AmountX(float x)
    {
      if (this._amounted > 0)
      {
        return;
      }
      if (this.IsPriceItem() || this.IsBagItem())
      {
        this.num *= x;
        ++this._amounted;
      }
    }

    public static PlayerItem Parse(string json)
    {
      try
      {
        return JsonUtility.FromJson<PlayerItem>(json);
      }
      catch (Exception e)
      {
        Utility.Error(e, "PlayerItemParse:" + json);
        // The error is logged and null is returned, so callers must check for null.
        return null;
      }
    }
    public static PlayerItem[] ParseArray(string json)
    {
      try
      {
        // A null result from the helper becomes an empty array, but an exception still returns
        // null.
        return JsonHelper.FromJson<PlayerItem>(json) ?? new PlayerItem[0];
      }
      catch (Exception e)
      {
        Utility.Error(e, "PlayerItemParseArray:" + json);
        return null;
      }
    }

    public override string ToString()
    {
      return $"{type},{id},{num:f2}";
    }
  }
}
