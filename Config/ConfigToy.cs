/*
 * Holds the toy config table. Each row gives a cost, a map restriction, quantity limits and a
 * resource name, and exposes checks derived from them.
 */
using UnityEngine;

namespace Config
{
    [Config(split = false, localized = true, preload = false)]
    public class ConfigToy : ConfigSource<ConfigToy, ConfigToy.Data>
    {
        [System.Serializable]
        public class Data : IConfigData
        {
            [Header("ID")] public int id;
            [Header("名称")] public string name;
            [Header("描述")] public string desc;

            [Header("类型")] public int type;
            /// <summary>
            /// 1 金币 2 钻石
            /// </summary>
            [Header("货币类型")] public PlayerItemType costType;
            [Header("价格")] public float price;
            [Header("地图")] public int map;
            [Header("数量上限")] public int maxQuantity;

            [Header("初始数量")] public int startQuantity;

            [Header("资源")] public string res;

            public int GetId
            {
                get { return id; }
            }

            /// <summary>
            /// A row counts as unlocked only when its starting quantity is at least one.
            /// </summary>
            public bool Unlocked
            {
                get { return startQuantity > 0; }
            }

            /// <summary>
            /// A price of 0 or below means the toy cannot be bought.
            /// </summary>
            public bool CanBuy
            {
                get { return price > 0; }
            }
            /// <summary>
            /// Zero means no limit, which is reported as int.MaxValue.
            /// </summary>
            public int MaxQuantity
            {
                get { return maxQuantity == 0 ? int.MaxValue : maxQuantity; }
            }

            /// <summary>
            /// Map 0 matches every map id; any other value must match exactly.
            /// </summary>
            public bool IsMap(int mapId)
            {
                if (map == 0)
                {
                    return true;
                }
                return mapId == map;
            }

            /// <summary>
            /// Falls back to the id as text: id 12 with an empty res gives "12".
            /// </summary>
            public string GetRes
            {
                get
                {
                    if (!string.IsNullOrEmpty(res))
                    {
                        return res;
                    }

                    return id.ToString();
                }
            }
        }
    }
}
