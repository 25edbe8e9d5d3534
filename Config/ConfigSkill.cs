/*
 * Holds the skill config table, whose rows carry an id, a description, a SkillType and an int
 * scene. Static helpers split a scene number into a room type and a room level, and find the first
 * row of a skill type. They also map each OpStatsType to a SkillType, so that a stat's description
 * can be read from the table.
 */
using UnityEngine;

namespace Config
{
    [Config(split = false, localized = true, preload = false)]
    public class ConfigSkill : ConfigSource<ConfigSkill, ConfigSkill.Data>
    {
        [System.Serializable]
        public class Data : IConfigData
        {
            [Header("id")]
            public int id;
            /// <summary>
            /// 技能描述
            /// </summary>
            [Header("技能描述")]
            public string desc;
            /// <summary>
            /// 技能类型
            /// </summary>
            [Header("技能类型")]
            public SkillType type;
            [Header("技能场景")]
            public int scene;

            public int GetId
            {
                get { return id; }
            }
        }


        /// <summary>
        /// Splits the scene by thousands: scene 2003 gives roomType 2 (DiningRoom) and roomLevel 3
        /// (VipRoom). The enum casts do not check that these values are defined.
        /// </summary>
        public static void Parse(int scene, out RoomType roomType, out RoomLevel roomLevel)
        {
            roomType = (RoomType)(scene / 1000);
            roomLevel = (RoomLevel)(scene % 1000);
        }

        /// <summary>
        /// Scans the rows in order and returns the first one with that type, or null when none
        /// matches.
        /// </summary>
        public static Data FindOfType(SkillType skillType)
        {
            foreach (var data in FindAll())
            {
                if (data.type == skillType)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Any value outside the five listed stats falls to CoinBonus, the same result as Finance.
        /// </summary>
        public static SkillType StatsType2SkillType(OpStatsType ost)
        {
            switch (ost)
            {
                case OpStatsType.Finance:
                    {
                        return SkillType.CoinBonus;
                    }
                case OpStatsType.Iq:
                    {
                        return SkillType.TrainingTimeReduce;
                    }
                case OpStatsType.Efficiency:
                    {
                        return SkillType.ServiceTimeReduce;
                    }
                case OpStatsType.Strategy:
                    {
                        return SkillType.ItemLevelCostReduce;
                    }
                case OpStatsType.Manage:
                    {
                        return SkillType.SalaryReduce;
                    }
                default:
                    return SkillType.CoinBonus;
            }
        }

        public static string GetStatsDesc(OpStatsType ost)
        {
            // Throws if no row has the mapped skill type, since FindOfType then returns null.
            return FindOfType(StatsType2SkillType(ost)).desc;
        }
    }
}
