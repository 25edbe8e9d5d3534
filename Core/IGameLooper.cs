/*
 * Contract for objects GameLooper drives: three opt-in flags and matching per-phase callbacks.
 */
namespace Core
{
    public interface IGameLooper
    {
        bool IsUpdate { get; }
        bool IsFixedUpdate { get; }
        bool IsLateUpdate { get; }

        void OnUpdate(float deltaTime);
        void OnFixedUpdate(float deltaTime);
        void OnLateUpdate(float deltaTime);
    }
}
