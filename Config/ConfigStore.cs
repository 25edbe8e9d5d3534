/*
 * Holds the store config table, one row per product, with its store id, price, StoreItemType and
 * item data. Each row parses its items string into PlayerItem values on first use and caches the
 * result. Static helpers scan the whole table for the first row matching an item id, a store id or
 * a type, or gather every row of one type.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;

namespace Config
{
    [Config(split = false, localized = true, preload = true)]
    public class ConfigStore : ConfigSource<ConfigStore, ConfigStore.Data>
    {
        [System.Serializable]
        public class Data : IConfigData
        {
            [Header("id")] public int id;
            [Header("商品id")] public string storeId;
            [Header("名称")] public string name;
            [Header("描述")] public string desc;
            [Header("价格")] public float price;
            [Header("商品类型")] public StoreItemType itemType;
            [Header("道具id")] public int itemId;
            [Header("数量")] public int amount;
            [Header("道具")] public string items;

            public int GetId
            {
                get { return id; }
            }

            /// <summary>
            /// This field is not serialized, so the cache starts null after each load and Items
            /// fills it once; later changes to items are not parsed again.
            /// </summary>
            [System.NonSerialized] private PlayerItem[] _items;

            public PlayerItem[] Items
            {
                get { return _items ?? (_items = PlayerItem.ParseArray(items)); }
            }

            public PlayerItem DefaultItem
            {
                // Assumes Items has at least one entry.
                get { return Items[0]; }
            }

            /// <summary>
            /// True only for the Pet and PetFood item types.
            /// </summary>
            public bool UseGems
            {
                get { return itemType == StoreItemType.Pet || itemType == StoreItemType.PetFood; }
            }
        }

        /// <summary>
        /// Compares itemId against the map id among Map-type rows only, and returns null if none
        /// matches.
        /// </summary>
        public static Data FindMap(int mapId)
        {
            foreach (var data in FindAllOfType(StoreItemType.Map))
            {
                if (data.itemId == mapId)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches rows of every type, so the first row with that itemId wins whatever its item
        /// type is.
        /// </summary>
        public static Data FindOfItemId(int id)
        {
            foreach (var data in FindAll())
            {
                if (data.itemId == id)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match; when error is set, a miss logs an error rather than
        /// throwing, and returns null.
        /// </summary>
        public static Data FindOfStoreId(string storeId, bool error = true)
        {
            foreach (var data in FindAll())
            {
                if (string.Equals(data.storeId, storeId, System.StringComparison.Ordinal))
                {
                    return data;
                }
            }
            if (error)
            {
                Debug.LogError("ConfigStoreNotFound:" + storeId);
            }
            return null;
        }

        public static Data FindOfType(StoreItemType type)
        {
            foreach (var data in FindAll())
            {
                if (data.itemType == type)
                {
                    return data;
                }
            }
            return null;
        }

        public static IList<Data> FindAllOfType(StoreItemType type)
        {
            var datas = new List<Data>();
            foreach (var data in FindAll())
            {
                if (data.itemType == type)
                {
                    Core.Utility.Union(datas, data);
                }
            }
            return datas;
        }
    }
}
