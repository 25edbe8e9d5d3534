/*
 * Pools plain class instances that implement IPoolObject, creating them with new T() and leaving
 * activity and reset to the object itself. When an entry is reused, PoolReset receives its index.
 * Destroying only deactivates an active entry, so the instance stays in the list.
 */
namespace Core
{
    /// <summary>
    /// 复杂类型
    /// </summary>
    public class ObjectPool<T> : BasePool<T> where T : class, IPoolObject, new()
    {
        public ObjectPool(int capacity) : base(capacity)
        {
        }

        protected override void Destroy(T entry) {
            if(entry.IsActive())
                SetActive(entry, false);
        }

        protected override bool IsActive(T entry) => entry.IsActive();

        protected override bool IsAlive(T entry) => entry != null;

        protected override void SetActive(T entry, bool value) {
            entry.SetActive(value);
        }

        protected override T SpawnNewObject(T entry) {
            // The template argument is ignored; the base passes default here because this pool has
            // no prefab.
            return new T();
        }

        protected override void PoolSpawnObject(T instance, int index) {
            instance.PoolReset(false, index);
        }
    }
}
