/*
 * Pooled prefab contract: a Pool opt-in flag and the id PrefabPool stamps on spawned copies.
 */
namespace Core
{
    public interface IPoolPrefab : IPoolGameObject
    {
        bool Pool { get; }
        int PrefabId { get; set; }
    }
}
