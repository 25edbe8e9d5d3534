/*
 * Keeps one ComponentPool per prefab, keyed by the prefab GameObject's instance id. PoolGet
 * creates that pool on the first request for a prefab, spawns a copy and stamps it with the key as
 * PrefabId. Recycle later uses that PrefabId to return the copy to the same pool. Clear destroys
 * every pool's objects and forgets the pools.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public class PrefabPool<T> where T : Component, IPoolPrefab
    {
        private readonly Dictionary<int, PoolData> m_Pool;

        public PrefabPool(int capacity = 256)
        {
            m_Pool = new Dictionary<int, PoolData>(capacity);
        }

        private class PoolData
        {
            public int id;
            public float createTime;
            public string path;
            public int group;
            public ComponentPool<T> pool;
        }

        public T PoolGet(T prefab, Vector3 pos, Quaternion rot)
        {
            if (!prefab.Pool)
            {
                Dbg.Error($"this object is not for pool:{prefab.gameObject.name}");
                return null;
            }

            // This is the instance id of the prefab object itself, so every copy of one prefab
            // shares a pool.
            var id = prefab.gameObject.GetInstanceID();
            if (!m_Pool.TryGetValue(id, out var val))
            {
                val = new PoolData
                {
                    id = id,
                    createTime = Time.time,
                    pool = new ComponentPool<T>(prefab)
                };
                m_Pool[id] = val;
            }

            var ins = val.pool.Spawn(pos, rot, null, false);
            // Recycle reads this id back to find the pool.
            ins.PrefabId = id;

            return ins;
        }

        public void Recycle(T instance)
        {
            if (!instance.Pool)
            {
                Dbg.Error($"this object is not for pool:{instance.gameObject.name}");
                return;
            }
            // Finds the pool by the id stamped in PoolGet; on a miss the error is logged and the
            // instance is left as it is.
            if (!m_Pool.TryGetValue(instance.PrefabId, out var pool))
            {
                Debug.LogError("Recycle pool not found:" + instance);
                return;
            }
            pool.pool.Recycle(instance);
        }

        public void Clear()
        {
            foreach (var keyValuePair in m_Pool)
            {
                keyValuePair.Value.pool.DestroyAll();
            }
            // Because the entries are removed, the next PoolGet for a prefab builds a new
            // ComponentPool.
            m_Pool.Clear();
        }

        /// <summary>
        /// Keeps the PoolData entry, so later spawns reuse the same emptied pool. The key read is
        /// the argument's GameObject instance id, or its PrefabId when it is an instance returned by PoolGet.
        /// </summary>
        public void Clear(T prefab)
        {
            if (m_Pool.TryGetValue(prefab.gameObject.GetInstanceID(), out var poolData)
                || m_Pool.TryGetValue(prefab.PrefabId, out poolData))
            {
                poolData.pool.DestroyAll();
            }
        }
    }
}
