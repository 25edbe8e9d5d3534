/*
 * Holds pet skill rows with a type, a scene and a weight. It also maps the manager stat types to
 * skill types, so a stat can show the description of its skill row.
 */
using Core;
using System;
using UnityEngine;

namespace Config
{
    /// <summary>
    /// 宠物技能
    /// </summary>
    [Config(split = false, localized = true, preload = false)]
    public class ConfigPetSkill : ConfigSource<ConfigPetSkill, ConfigPetSkill.Data>
    {
        [Serializable]
        public class Data : IConfigData
        {
            [Header("id")]
            public int id;
            [Header("技能描述")]
            public string desc;
            [Header("技能类型")]
            public SkillType type;
            [Header("技能场景")]
            public int scene;
            [Header("技能权重")]
            public float weight;

            public int GetId => this.id;
        }

        /// <summary>
        /// Returns the first row in FindAll order with that type, or null if there is none.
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
        /// Maps each stat to a skill type, and falls back to CoinBonus for any other value.
        /// </summary>
        public static SkillType StatsType2SkillType(OpStatsType ost)
        {
            switch (ost)
            {
                case OpStatsType.Finance:
                    return SkillType.CoinBonus;
                case OpStatsType.Iq:
                    return SkillType.TrainingTimeReduce;
                case OpStatsType.Efficiency:
                    return SkillType.ServiceTimeReduce;
                case OpStatsType.Strategy:
                    return SkillType.ItemLevelCostReduce;
                case OpStatsType.Manage:
                    return SkillType.SalaryReduce;
            }

            return SkillType.CoinBonus;
        }

        public static string GetStatsDesc(OpStatsType ost)
        {
            // If no row has the mapped skill type, FindOfType returns null and reading desc throws
            // a NullReferenceException.
            return FindOfType(StatsType2SkillType(ost)).desc;
        }
    }
}
