/*
 * Holds pet rows, each linked to its next growth phase through nextId. The config class itself
 * also carries three weight tables, for identify, open-mind and go-out.
 */
using Core;
using System;
using UnityEngine;

namespace Config
{
    /// <summary>
    /// 宠物
    /// </summary>
    [Config(split = false, localized = true, preload = false)]
    public class ConfigPet : ConfigSource<ConfigPet, ConfigPet.Data>
    {
        [Serializable]
        public class Data : IConfigData
        {
            /// <summary>
            /// id
            /// </summary>
            [Header("id")]
            public int id;
            /// <summary>
            /// 名称
            /// </summary>
            [Header("名称")]
            public string name;
            /// <summary>
            /// 描述
            /// </summary>
            [Header("描述")]
            public string desc;
            /// <summary>
            /// 类型
            /// </summary>
            [Header("类型")]
            public PetType type;
            [Header("资源")]
            public string path;
            [Header("下一阶段id")]
            public int nextId;
            [NonSerialized]
            private ConfigSkill.Data _skill1;

            public int GetId => this.id;
            /// <summary>
            /// A nextId of 0 marks the final phase.
            /// </summary>
            public bool HasNextPhase => this.nextId != 0;

            
        }


        /// <summary>
        /// These arrays sit on the config class rather than on Data, so there is one set for the
        /// whole table instead of one per row.
        /// </summary>
        [Header("宠物鉴定权重")]
        public MinMaxWeight[] petIdentifyWeight;
        [Header("宠物开智权重")]
        public MinMaxWeight[] petOpenMindWeight;
        [Header("宠物远行权重")]
        public MinMaxWeight[] petGoOutWeight;
    }
}
