/*
 * Holds localized achievement rows whose reward and goal are kept as strings and turned into
 * objects only when first read. The reward string becomes a PlayerItem array through Items, and
 * the goal string is read as JSON into one of the target shapes declared below, chosen by the
 * caller through GetTarget.
 */
using System;
using UnityEngine;


namespace Config
{
  [Config(split = false, localized = true, preload = false)]
  public class ConfigAchievement : ConfigSource<ConfigAchievement, ConfigAchievement.Data>
  {
    [Serializable]
    public class Data : IConfigData
    {
        [Header("ID")]
        public int id;

        [Header("名称")]
        public string name;

        [Header("描述")]
        public string desc;

        [Header("类型")]
        public AchievementType type;

        [Header("奖励")]
        public string items;

        [Header("要求")]
        public string target;

        private object _targetObject;
        private PlayerItem[] _items;


        /// <summary>
        /// 是否属于功能性成就,该类成就不显示在玩家的成就列表中,仅用作数据传递或者其他用处
        /// </summary>
        public bool Hide { get { return id < 0; } }


        public int GetId { get { return id; } }

        /// <summary>
        /// Reading this parses and caches Items on first use.
        /// </summary>
        public bool HasReward { get { return Items.Length > 0; } }

        /// <summary>
        /// Parses target once and keeps the result. Later calls return the cached object cast to
        /// the requested T, whatever type it was parsed as. On a parse error the error is logged
        /// and the cache stays null, so the call returns null and the next call tries again.
        /// </summary>
        public T GetTarget<T>() where T : class
        {
            if (_targetObject == null)
            {
                try
                {
                    _targetObject = JsonUtility.FromJson<T>(target);
                }
                catch (Exception e)
                {
                    Core.Utility.Error(e, GetType().ToString());
                }
            }
            return (T) _targetObject;
        }

        public PlayerItem[] Items {
            get { return _items ?? (_items = PlayerItem.ParseArray(items)); }
        }
    }

    [Serializable]
    public class HotelStarTarget : IPlayerTarget
    {
        public int hotelId;
        public int starRequire;
    }

    [Serializable]
    public class HotelEarnTarget : IPlayerTarget
    {
        public int hotelId;
        public int totalEarn;
    }

    [Serializable]
    public class ActiveAdTarget : IPlayerTarget
    {
        public AdType adType;
    }

    [Serializable]
    public class ManagerGetsTarget : IPlayerTarget
    {
        public int count;
    }

    [Serializable]
    public class TotalGemsTarget : IPlayerTarget
    {
        public int gems;
    }
  }
}
