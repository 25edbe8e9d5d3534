/*
 * Keeps a reusable list of T entries whose lifetime rules come from subclasses through the
 * abstract liveness, activity, creation and destruction hooks. Spawn first reuses the lowest-index
 * entry that is alive but inactive: it prepares that entry with PoolSpawnObject and then activates
 * it. If no such entry exists and Count has reached the list's Capacity, overType decides whether
 * a live entry is taken over or a new one is appended. Recycle and RecycleAll only deactivate
 * entries so later Spawn calls can reuse them, while DestroyAll destroys live entries and empties
 * the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// IPool of type T
    /// </summary>
    public abstract class BasePool<T> : IEnumerable<T>, IPool
    {
        protected readonly T prefab;
        /// <summary>
        /// The capacity given to this list is the size at which Spawn starts consulting overType;
        /// List.Capacity grows once Add goes past it.
        /// </summary>
        protected readonly List<T> pool;

        /// <summary>
        /// Default pool capacity;
        /// </summary>
        protected const int DefaultCapacity = 64;

        /// <summary>
        /// Spawn reads this only when no usable entry exists and Count has reached the list's
        /// Capacity.
        /// </summary>
        public PoolOverType overType;

        protected abstract bool IsAlive(T entry);

        protected abstract bool IsActive(T entry);

        protected abstract void SetActive(T entry, bool value);

        protected abstract void Destroy(T entry);

        /// <summary>
        /// Creates a fresh instance from the given template; Spawn appends it to the list without
        /// calling PoolSpawnObject or SetActive on it.
        /// </summary>
        protected abstract T SpawnNewObject(T entry);

        /// <summary>
        /// Prepares an existing entry just before Spawn reactivates it; index is the entry's
        /// position in the list.
        /// </summary>
        protected abstract void PoolSpawnObject(T instance, int index);

        protected BasePool(T prefab, int capacity = DefaultCapacity)
        {
            this.prefab = prefab;
            pool = new List<T>(capacity);
        }

        /// <summary>
        /// Chains to the capacity-only constructor, so prefab stays default.
        /// </summary>
        protected BasePool() : this(DefaultCapacity)
        {
            
        }

        protected BasePool(int capacity) : this(default, capacity)
        {
            
        }

        protected T Prefab => prefab;

        public int Count => pool.Count;

        public List<T> Pool => pool;

        public T this[int key] => pool[key];

        public IEnumerable<T> UsingItems
        {
            get
            {
                foreach (var entry in pool)
                {
                    if (IsUsing(entry))
                        yield return entry;
                }
            }
        }

        /// <summary>
        /// Counts only entries that are alive and active. For [A active, B inactive, C active],
        /// index 1 returns C; default comes back when fewer such entries exist.
        /// </summary>
        public T GetActiveOfIndex(int index)
        {
            int active = 0;
            for (int i = 0, length = pool.Count; i < length; i++)
            {
                T entry = pool[i];
                if (IsUsing(entry))
                {
                    if (active == index) return entry;
                    active++;
                }
            }
            return default;
        }

        public int GetActiveCount()
        {
            int active = 0;
            for (int i = 0, length = pool.Count; i < length; i++)
            {
                T entry = pool[i];
                if (IsUsing(entry))
                {
                    active++;
                }
            }
            return active;
        }

        public bool IsUsable(T entry) => IsAlive(entry) && !IsActive(entry);

        public bool IsUsing(T entry) => IsAlive(entry) && IsActive(entry);

        protected virtual T Spawn(T spawnPrefab)
        {
            int capacity = pool.Count;
            for (int i = 0; i < capacity; i++)
            {
                T entry = pool[i];
                if (IsUsable(entry))
                {
                    PoolSpawnObject(entry, i);
                    SetActive(entry, true);
                    return entry;
                }
            }

            // This is reached only when no alive-but-inactive entry exists, so any alive entry
            // found below is currently in use and is re-prepared and reactivated in place.
            if (capacity >= pool.Capacity)
            {
                switch (overType)
                {
                    case PoolOverType.Overflow:
                        break; // Default Over
                    case PoolOverType.Cycle:
                        // Cycle takes the first alive entry from the front of the list.
                        for (int i = 0; i < capacity; i++)
                        {
                            T entry = pool[i];
                            if (IsAlive(entry))
                            {
                                PoolSpawnObject(entry, i);
                                SetActive(entry, true);
                                return entry;
                            }
                        }

                        break; // Default Over
                    case PoolOverType.Truncate:
                        // Truncate takes the last alive entry instead.
                        for (int i = capacity - 1; i >= 0; i--)
                        {
                            T entry = pool[i];
                            if (IsAlive(entry))
                            {
                                PoolSpawnObject(entry, i);
                                SetActive(entry, true);
                                return entry;
                            }
                        }

                        break;
                    default:
                        break;
                }
            }

            // Overflow, or finding no alive entry, falls through to creating and appending a new
            // entry, which pushes Count past the old Capacity.
            T newEntry = SpawnNewObject(spawnPrefab);
            pool.Add(newEntry);
            return newEntry;
        }

        public T Spawn()
        {
            return Spawn(Prefab);
        }

        /// <summary>
        /// Objects not held by the pool are destroyed instead of kept; Contains is a linear search.
        /// </summary>
        public void Recycle(T obj)
        {
            if (pool.Contains(obj))
            {
                SetActive(obj, false);
            }
            else
            {
                Destroy(obj);
            }
        }

        public void RecycleAt(int index)
        {
            // Out-of-range indices are ignored.
            if (index >= 0 && pool.Count > index)
                SetActive(pool[index], false);
        }

        public void RecycleAll()
        {
            for (var i = 0; i < pool.Count; i++)
            {
                var entry = pool[i];
                if (IsActive(entry))
                {
                    SetActive(entry, false);
                }
            }
        }

        public void DestroyAll()
        {
            // Dead entries are skipped before destroying. Clear then drops every slot, so later
            // spawns create new instances.
            foreach (T entry in pool)
            {
                if (IsAlive(entry))
                {
                    Destroy(entry);
                }
            }

            pool.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)pool).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)pool).GetEnumerator();
        }
    }
}
