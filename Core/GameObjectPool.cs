/*
 * Pools plain GameObjects: null checks, activeSelf and SetActive serve as the BasePool hooks,
 * Object.Instantiate of the prefab creates new entries, and reuse adds no extra preparation.
 * NewGameObjectPool keeps those rules but creates an empty GameObject instead of copying the
 * prefab.
 */
using UnityEngine;

namespace Core
{
    public class GameObjectPool : BasePool<GameObject>
    {
        public GameObjectPool(GameObject prefab, int capacity = DefaultCapacity) : base(prefab, capacity)
        {
        }

        protected override bool IsAlive(GameObject entry)
        {
            // Uses Unity's null comparison, so a destroyed GameObject counts as dead.
            return entry != null;
        }

        protected override bool IsActive(GameObject entry)
        {
            return entry.activeSelf;
        }

        protected override void SetActive(GameObject entry, bool value)
        {
            entry.SetActive(value);
        }

        protected override void Destroy(GameObject entry)
        {
            Object.Destroy(entry);
        }

        protected override GameObject SpawnNewObject(GameObject entry)
        {
            return Object.Instantiate(entry);
        }

        /// <summary>
        /// Reused entries are only reactivated; their transform and state stay as they were.
        /// </summary>
        protected override void PoolSpawnObject(GameObject instance, int index)
        {
        }
    }

    public class NewGameObjectPool : GameObjectPool
    {
        public NewGameObjectPool(GameObject prefab, int capacity) : base(prefab, capacity)
        {
        }

        protected override GameObject SpawnNewObject(GameObject entry)
        {
            // The template argument is ignored.
            return new GameObject();
        }
    }
}
