/*
 * Defines the lookup layer for config tables: each table is a ScriptableObject holding an array of
 * rows that expose an int id. Static lookups on ConfigSource<TConfig, TData> forward to
 * ConfigSource<TData>, which calls ConfigDb, which calls the IConfigDb stored in ConfigDb.db. That
 * field must be set before any static lookup runs. An instance can also search its own rows with
 * Find, and weighted random choice is offered both as a static and as an array extension.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Config
{
    public interface IConfigData
    {
        int GetId { get; }
    }

    public interface IConfigDb
    {
        TConfig FindConfigFile<TConfig>(int id) where TConfig : ConfigSource;

        TData FindConfigData<TConfig, TData>(int id) where TConfig : ConfigSource<TData>
            where TData : class, IConfigData;
    }

    public interface IWeight
    {
        float GetWeight { get; }
    }

    public static class WeightExtension
    {
        /// <summary>
        /// Extension form of ConfigSource&lt;TData&gt;.RandomWeight, which does not use TData.
        /// </summary>
        public static T RandomWeight<T>(this T[] weights) where T : IWeight
        {
            return ConfigSource<IConfigData>.RandomWeight(weights);
        }
    }

    /// <summary>
    /// A non-generic base, so that IConfigDb and ConfigDb.Find can constrain on any table type.
    /// </summary>
    public class ConfigSource : ScriptableObject
    {
    }

    /// <summary>
    /// TConfig is the concrete table class itself, which lets the statics below call the generic
    /// lookups without the caller naming the type again.
    /// </summary>
    public class ConfigSource<TConfig, TData> : ConfigSource<TData> where TConfig : ConfigSource<TData> where TData : class, IConfigData
    {
        public static TConfig File
        {
            get
            {
                return ConfigDb.Find<TConfig>();
            }
        }

        public static TData FindOfId(int id, bool error = true)
        {
            return FindOfId<TConfig>(id, error);
        }

        public static TData[] FindAll(bool error = true)
        {
            return FindAll<TConfig>(error);
        }
    }

    public class ConfigSource<TData> : ConfigSource where TData : class, IConfigData
    {
        public TData[] data;

        /// <summary>
        /// Throws if data is null or empty, since nothing checks either case.
        /// </summary>
        public TData First
        {
            get { return data[0]; }
        }

        /// <summary>
        /// Scans the rows in order and returns the first one whose GetId equals id. A null data
        /// array returns null even when error is true; otherwise a miss throws only when error is
        /// set.
        /// </summary>
        public TData Find(int id, bool error = false)
        {
            if (data == null)
            {
                return default(TData);
            }
            var c = data.Length;
            for (var i = 0; i < c; i++)
            {
                var data = this.data[i];
                if (data.GetId == id)
                {
                    return data;
                }
            }
            if (error)
            {
                throw new NullReferenceException(string.Format("ConfigData:{0}:{1}", typeof(TData), id));
            }
            return default(TData);
        }

        /// <summary>
        /// Goes through ConfigDb, so ConfigDb.db must be set; with error true, a missing row throws
        /// instead of returning null.
        /// </summary>
        public static TData FindOfId<T>(int id, bool error = true) where T : ConfigSource<TData>
        {
            var data = ConfigDb.Find<T, TData>(id);
            if (data == null && error)
            {
                throw new NullReferenceException(string.Format("配置数据未找到,检查文件:{0},Id:{1}", typeof(T), id));
            }
            return data;
        }

        public static TData[] FindAll<T>(bool error = true) where T : ConfigSource<TData>
        {
            // ConfigDb.Find gets its default id of -1 here. If no table comes back, reading data
            // throws before the null check runs.
            var data = ConfigDb.Find<T>().data;
            if (data == null && error)
            {
                throw new NullReferenceException(string.Format("配置文件未找到:{0}", typeof(T)));
            }
            return data;
        }

        /// <summary>
        /// Walks a cumulative sum. For weights 1 and 3 the sum is 4, and a draw of 2.5 passes the
        /// first item (cur 1) and stops at the second (cur 4). With all weights zero the draw is 0,
        /// so the first item is returned.
        /// </summary>
        public static T RandomWeight<T>(T[] weights) where T : IWeight
        {
            var sum = weights.Sum(g => g.GetWeight);
            var random = UnityEngine.Random.Range(0.0f, sum);
            var cur = 0.0f;
            foreach (var w in weights)
            {
                cur += w.GetWeight;
                if (random <= cur)
                {
                    return w;
                }
            }
            // Reached for an empty array, where the sum and the draw are both 0.
            return default(T);
        }
    }

    public static class ConfigDb
    {
        /// <summary>
        /// Must be assigned before any lookup, because every ConfigDb call dereferences it.
        /// </summary>
        public static IConfigDb db;

        public static TConfig Find<TConfig>(int id = -1) where TConfig : ConfigSource
        {
            return db.FindConfigFile<TConfig>(id);
        }

        public static TData Find<TConfig, TData>(int id) where TConfig : ConfigSource<TData>
            where TData : class, IConfigData
        {
            return db.FindConfigData<TConfig, TData>(id);
        }
    }
}
