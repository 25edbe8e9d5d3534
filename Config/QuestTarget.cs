/*
 * Holds the requirement shapes that quest target JSON is parsed into through
 * ConfigQuest.Data.GetTarget. In ItemLevelUpQuestTarget, a zero or empty field means that part is
 * not required. When includeChild is set, an id matches any later level in the item's upgrade
 * chain.
 */
using Core;
namespace Config
{
  /// <summary>
  ///     道具升级任务要求
  /// </summary>
  public class ItemLevelUpQuestTarget : IPlayerTarget
  {
    public int id;
    public ItemType itemType;
    public int level;
    public int num;
    public bool includeChild;
    public override string ToString()
    {
      return this.id.ToString() + ", " + this.itemType.ToString() + ", " + this.level.ToString() + ", " + this.num.ToString();
    }
    public bool RequestId
    {
      get
      {
        return this.id != 0;
      }
    }
    public bool RequestLevel
    {
      get
      {
        return this.level > 0;
      }
    }
    public bool RequestType
    {
      get
      {
        // An itemType of 0 means any type is accepted.
        return this.itemType != 0;
      }
    }
    public bool RequestNum
    {
      get
      {
        return this.num > 0;
      }
    }
    public bool IsIdMatched(int itemId)
    {
      return this.IsIdMatched(itemId, this.id);
    }
    /// <summary>
    /// Walks forward through the chain from sourceId using FindNextLevel. Take the chain
    /// 101→102→103 and a target of 101 with includeChild set: item 103 fails at 101, then at 102,
    /// and then matches. Without includeChild it is false. When no id is requested, any item
    /// matches.
    /// </summary>
    public bool IsIdMatched(int itemId, int sourceId)
    {
      if (this.RequestId)
      {
        if (itemId == sourceId)
        {
          return true;
        }
        if (this.includeChild)
        {
          ConfigItem.Data next = ConfigItem.FindNextLevel(sourceId);
          return next != null && this.IsIdMatched(itemId, next.id);
        }
        return false;
      }
      return true;
    }
  }
  /// <summary>
  ///     建造房间任务要求
  /// </summary>
  public class BuildRoomQuestTarget : IPlayerTarget
  {
    public int[] id;
    /// <summary>
    /// Returns true if roomId appears anywhere in the id array.
    /// </summary>
    public bool ContainRoom(int roomId)
    {
      foreach (int value in this.id)
      {
        if (value == roomId)
        {
          return true;
        }
      }
      return false;
    }
  }
  /// <summary>
  ///     员工任务要求
  /// </summary>
  public class EmployeeQuestTarget : IPlayerTarget
  {
    public int[] id;
    /// <summary>
    /// Returns true if employeeId appears anywhere in the id array.
    /// </summary>
    public bool ContainEmployee(int employeeId)
    {
      foreach (int value in this.id)
      {
        if (value == employeeId)
        {
          return true;
        }
      }
      return false;
    }
  }
  public class CompleteListQuestTarget : IPlayerTarget
  {
    public int num;
  }
  public class ClickCoinQuestTarget : IPlayerTarget
  {
    public int num;
  }
}
