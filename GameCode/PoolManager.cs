/*
 * A singleton registry of object pools keyed by pool name, each created on first spawn from the
 * prefab AssetManager returns for that name. Component spawns use ComponentPool<Component> and
 * GameObject spawns use GameObjectPool. Both are stored as object and cast back, so a name must
 * always be used with the same kind. Every spawn writes its own overflow mode into the pool.
 * DestroyAll destroys and forgets every pool, so the next spawn reloads the prefab.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace GameCode
{
    public class PoolManager : ClassSingleton<PoolManager>
    {
        /// <summary>
        /// Values are ComponentPool&lt;Component&gt; or GameObjectPool; DestroyAll treats each one
        /// as IPool.
        /// </summary>
        private Dictionary<string, object> _pools;

        #region implement ClassSingleton

        protected override void OnAwake()
        {
            _pools = new Dictionary<string, object>(256);
        }
        #endregion

        #region API

        public void DestroyAll()
        {
            foreach (var v in _pools.Values)
            {
                ((IPool) v).DestroyAll();
            }
            
            _pools.Clear();
        }
        
        /*生成FxActor*/
        public FxActor SpawnFxs(string fxName, Vector3 pos)
        {
            // Overflow pools start at 32 slots, for effects that may play many times at once.
            return SpawnFx(fxName, pos, PoolOverType.Overflow);
        }
        /// <summary>
        /// Returns null for an empty name or a missing prefab. Otherwise the actor is registered
        /// with ActorEngine before it is returned.
        /// </summary>
        public FxActor SpawnFx(string fxName, Vector3? pos = null, PoolOverType spawnType = PoolOverType.Cycle)
        {
            var actor = Spawn<FxActor>(fxName, pos, spawnType);
            if (actor == null)
            {
                return null;
            }
            
            ActorEngine.instance.RegisterActorIfNot(actor);
            return actor;
        }
        public T SpawnSingle<T>(string poolName, Vector3? pos = null) where T:Component
        {
            return Spawn<T>(poolName, pos, PoolOverType.Cycle);
        }
        public T SpawnMany<T>(string poolName, Vector3? pos = null) where T:Component
        {
            return Spawn<T>(poolName, pos, PoolOverType.Overflow);
        }
        /// <summary>
        /// An empty name or a missing prefab returns null without storing a pool, so the next call
        /// tries the load again.
        /// </summary>
        public T Spawn<T>(string poolName, Vector3? pos = null, PoolOverType spawnType = PoolOverType.Cycle) where T:Component
        {
            if (string.IsNullOrEmpty(poolName))
            {
                return null;
            }

            object pool;
            if (!_pools.TryGetValue(poolName, out pool))
            {
                var prefab = AssetManager.instance.GetComponent<T>(poolName);
                if (prefab == null)
                {
                    return null;
                }
                // Initial size only: 1 for Cycle, 32 for Overflow. Later calls reuse the
                // pool whatever mode they pass.
                int size = (spawnType == PoolOverType.Cycle ? 1 : 32);
                pool = new ComponentPool<Component>(prefab, size);
                _pools[poolName] = pool;
            }

            // The cast to T fails if the name was first pooled with a different component type.
            var v = (ComponentPool<Component>)pool;
            // The mode persists on the pool: SpawnMany after SpawnSingle leaves the pool in
            // Overflow for later callers until another call changes it.
            v.overType = spawnType;
            return (T)v.Spawn(pos, null);
        }
        public GameObject SpawnGameObject(string poolName, Vector3? pos = null, PoolOverType spawnType = PoolOverType.Cycle)
        {
            if (string.IsNullOrEmpty(poolName))
            {
                return null;
            }
            
            object pool;
            if (!_pools.TryGetValue(poolName, out pool))
            {
                var prefab = AssetManager.instance.GetGameObject(poolName);
                if (prefab == null)
                {
                    return null;
                }
                int size = (spawnType == PoolOverType.Cycle ? 1 : 32);
                pool = new GameObjectPool(prefab, size);
                _pools[poolName] = pool;
            }
            
            var v = (GameObjectPool)pool;
            v.overType = spawnType;
            var o = v.Spawn();
            // The position is set only when one is given; otherwise the object keeps whatever the
            // pool left it with.
            if (pos != null)
            {
                o.transform.position = pos.Value;
            }

            return o;
        }
        #endregion
    }

}
