/*
 * Per-hotel layout and tuning rows, stored one file per id. Each row holds weighted tables for how
 * guests arrive and in what group size, plus a list of rooms with their employees and their items
 * by location. Room cost totals take the build price from ConfigRoom and upgrade costs from
 * ConfigItem level chains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Config
{
  [Config(split = true, localized = false, preload = false)]
  public class ConfigHotel:ConfigSource<ConfigHotel,ConfigHotel.Data>
  {
    /// <summary>
    /// Matches on the id's decimal text, so "7" finds id 7, while "07" or " 7" find nothing and
    /// return null.
    /// </summary>
    public static Data FindOfId(string id)
    {
      foreach (var data in FindAll())
      {
        if (data.id.ToString() == id) return data;
      }
      return null;
    }

    [Serializable]
    public class Data:IConfigData
    {
      [Header("Id")]
      public int id;
      [Header("场景")]
      public string scene;
      [Header("初始资金")]
      public int money;
      [Header("初始时间")]
      public int startTime;

      [Header("初始客流")]
      public float guestTraffic;
      [Header("最大客人数")]
      public int maxGuestCount = 100;
      [Header("客人抵达类型权重")]
      public Weight[] guestArriveWeight;
      [Header("客人数量权重")]
      public Weight[] guestSizeWeight;
      [Header("开始营业时间")]
      public int openTime;
      [Header("结束营业时间")]
      public int closeTime;
      [Header("人类移动速度")]
      public float humanMoveSpeed = 1;
      [Header("员工移动速度")]
      public float workerMoveSpeed = 1;
      [Header("载具移动速度")]
      public float carMoveSpeed = 1.5f;

      [Header("客人刷新间隔(秒)")]
      public float guestSpawnCd = 1800;

      [Header("客人客房停留时长")]
      public float guestInRoomStayTime = 1800;

      [Header("赞助人基础奖励")]
      public float sponsorBasePrize = 200;
      [Header("房间")]
      public List<NewRoom> rooms;

      public int GetId { get { return id; } }

      public Weight GetArrive()
      {
        // Both pickers pass their weighted table to RandomWeight and return the entry it picks.
        return RandomWeight(guestArriveWeight);
      }

      public Weight GetSize()
      {
        return RandomWeight(guestSizeWeight);
      }

      private bool Find(NewRoom[] rooms,int roomId,out NewRoom room)
      {
        foreach (var r in rooms)
        {
          if (r.id == roomId)
          {
            room = r;
            return true;
          }
        }
        room = null;
        return false;
      }

      /// <summary>
      /// 根据Id查找房间
      /// </summary>
      public NewRoom FindRoomOfId(int roomId)
      {
        // A linear scan that returns the first room with this id, or null; a null rooms list
        // throws on the foreach.
        foreach (var room in rooms)
        {
          if (room.id == roomId)
          {
            return room;
          }
        }
        return null;
      }

      /// <summary>
      /// 根据Id查找房间
      /// </summary>
      public NewRoom FindRoomOfId(string roomId)
      {
        // Works like the int overload but compares the id's text, with the same exact-string
        // matching as FindOfId(string).
        foreach (var room in rooms)
        {
          if (room.id.ToString() == roomId)
          {
            return room;
          }
        }
        return null;
      }

      public NewRoom FindRoomContainsEmployee(int[] employees)
      {
        // Returns the first room holding any of the given employee ids, or null; an empty id array
        // matches no room.
        foreach (var r in rooms)
        {
          if (r.HasEmployee(employees)) return r;
        }
        return null;
      }

      /// <summary>
      /// 客人Fit数据
      /// </summary>
      [Serializable]
      public struct Weight:IWeight
      {
        /// <summary>
        /// 本次刷新概率集权重
        /// </summary>
        public float weight;
        /// <summary>
        /// 刷新的客人数量
        /// </summary>
        public int value;

        public float GetWeight
        {
          get { return weight;}
        }
      }
    }

    /// <summary>
    /// 一个场景的所有房间信息数据
    /// </summary>
    [Serializable]
    public class NewRoom
    {
      public int id;
      public RoomType roomType;
      public NewEmployee[] employees;
      public List<NewItem> items;

      /// <summary>
      /// 房间是否已经解锁
      /// </summary>
      public bool unlocked = true;

      /// <summary>
      /// Starts with empty employee and item collections so that HasEmployee, FindItemAtLocate and
      /// the cost methods can loop over a new room without null checks.
      /// </summary>
      public NewRoom()
      {
        employees = new NewEmployee[0];
        items = new List<NewItem>();
      }

      public bool HasEmployee(int[] employeeIds)
      {
        // Returns true as soon as any one id matches; an empty array gives false.
        foreach (var i in employeeIds)
        {
          if (HasEmployee(i)) return true;
        }
        return false;
      }

      public bool HasEmployee(int employeeId)
      {
        foreach (var e in employees)
        {
          if(e.id == employeeId) return true;
        }
        return false;
      }

      /// <summary>
      /// 查找某个位置的物品,不存在返回null
      /// </summary>
      public NewItem FindItemAtLocate(int locateId)
      {
        // Returns the first item at that location in list order.
        foreach (var item in items)
        {
          if (item.locateId == locateId) return item;
        }
        return null;
      }
        
      /// <summary>
      /// 房间总花费价值:解锁费用+所有物品最大等级
      /// </summary>
      public float CalcRoomTotalCost()
      {
        // Example: a locked room with buildPrice 1000 and one coin item whose level chain costs
        // 10, 20 and 30 totals 1000 + 60 = 1060; once unlocked, the same room totals 60.
        float total = 0;
        var roomCfg = ConfigRoom.FindOfId(id);

        //未解锁-->有解锁Cost计算
        if(!unlocked) total += roomCfg.buildPrice;

        //计算该房间的所有物品的最大等级花费
        var itemCost = CalcRoomItemsLvMaxTotalCost();
        total += itemCost;

        return total;
      }

      /// <summary>
      /// 计算该房间所有物品的全部升级费用
      /// </summary>
      public float CalcRoomItemsLvMaxTotalCost()
      {
        float total = 0;
        foreach (var item in items)
        {
          float itemCost = 0;
          var itemCfg = ConfigItem.FindOfId(item.id);
          // Only items whose first level is bought with coins are counted; any other cost type
          // adds 0 for that item.
          if (itemCfg.costType == PlayerItemType.Coin)
          {
            // Walks the level chain from this item's config through Next until it returns null,
            // adding every level's levelUpCost, including the starting level's.
            while (itemCfg != null)
            {
              itemCost += itemCfg.levelUpCost;
              itemCfg = itemCfg.Next();
            }
          }
          total += itemCost;
        }

        return total;
      }
    }

    [Serializable]
    public class NewItem
    {
      public int locateId;
      public int id;
    }

    [Serializable]
    public class NewEmployee
    {
      public int index;
      public int id;
    }
  }
}
