/*
 * Pools Unity components by mapping the base hooks onto the owning GameObject: null checks for
 * liveness, activeSelf and SetActive for activity, Object.Destroy of the GameObject, and
 * Object.Instantiate for new instances. A public Spawn overload stores its placement arguments in
 * the nullable fields, and base Spawn then either applies them to a reused entry in
 * PoolSpawnObject or passes them to Instantiate in SpawnNewObject. Reuse clears that state right
 * after applying it. After a reuse, any IPoolReset component on the instance is told its pool
 * index.
 */
using UnityEngine;

namespace Core
{
    /// <summary>
    /// UnityEngine.Component
    /// </summary>
    public class ComponentPool<T> : BasePool<T> where T : Component
    {
        // for Instantiate
        private Vector3? _spawnPos;
        private Quaternion? _spawnRot;
        private Transform _parent;
        /// <summary>
        /// When this is null, a reused entry keeps its parent. Every placement overload sets it to
        /// a non-null bool, even false.
        /// </summary>
        private bool? _stayWorldPos;

        public ComponentPool(T prefab, int capacity) : base(prefab, capacity)
        {
        }

        public ComponentPool(T prefab) : base(prefab)
        {
        }

        public ComponentPool() : base(DefaultCapacity)
        {
        }

        public ComponentPool(int capacity) : base(capacity)
        {
        }

        /* Spawn Series */

        protected override T Spawn(T entry)
        {
            // Clearing here means the parameterless Spawn, which reaches this override through the
            // base class, never applies placement left over from an earlier call.
            ClearState();
            return base.Spawn(entry);
        }

        // Pool.Spawn
        public T Spawn(Vector3 pos)
        {
            // Passing false rather than null for stayWorldPos means a reused entry is reparented
            // to null, the scene root, before its position is set.
            return Spawn(Prefab, pos, null, null, false);
        }

        public T Spawn(Transform parent, bool stayWorldPos = false)
        {
            return Spawn(Prefab, null, null, parent, stayWorldPos);
        }

        public T Spawn(T entry, Transform parent, bool stayWorldPos = false)
        {
            return Spawn(entry, null, null, parent, stayWorldPos);
        }

        /* Spawn Series End */

        private void ClearState()
        {
            _spawnPos = null;
            _spawnRot = null;
            _stayWorldPos = null;
            _parent = null;
        }

        protected override void PoolSpawnObject(T instance, int index)
        {
            var tr = instance.transform;
            // The parent is applied before position and rotation, so those are then set as world
            // values.
            if (_stayWorldPos != null)
                tr.SetParent(_parent, (bool)_stayWorldPos);
            if (_spawnPos != null)
                tr.position = (Vector3)_spawnPos;
            if (_spawnRot != null)
                tr.rotation = (Quaternion)_spawnRot;

            ClearState();

            // GetComponent looks only on this instance's GameObject; index is the entry's slot in
            // the pool.
            var com = instance.GetComponent<IPoolReset>();
            if (com != null)
            {
                com.PoolReset(false, index);
            }
        }

        public T Spawn(Vector3? pos, Quaternion? rot, Transform parent = null, bool stayWorldPos = false)
        {
            return Spawn(Prefab, pos, rot, parent, stayWorldPos);
        }

        public T Spawn(T entry, Vector3? pos, Quaternion? rot, Transform parent = null, bool stayWorldPos = false)
        {
            _spawnPos = pos;
            _spawnRot = rot;
            _parent = parent;
            _stayWorldPos = stayWorldPos;
            // Calls base.Spawn directly, skipping the override that would clear the placement just
            // stored.
            return base.Spawn(entry);
        }

        protected override bool IsAlive(T entry) => entry != null;

        protected override void Destroy(T entry)
        {
            // MonoBehaviour
            Object.Destroy(entry.gameObject);
        }

        protected override void SetActive(T entry, bool value)
        {
            entry.gameObject.SetActive(value);
        }

        protected override bool IsActive(T entry) => entry.gameObject.activeSelf;

        // When init pool capacity
        protected override T SpawnNewObject(T entry)
        {
            // With neither position nor rotation set, Instantiate uses the parent overload;
            // otherwise a missing position or rotation falls back to the template's own transform.
            return _spawnPos == null && _spawnRot == null
                ? Object.Instantiate(entry, _parent, (bool)(_stayWorldPos ?? false))
                : Object.Instantiate(entry, _spawnPos ?? entry.gameObject.transform.position,
                    _spawnRot ?? entry.gameObject.transform.rotation, _parent);
        }
    }
}
