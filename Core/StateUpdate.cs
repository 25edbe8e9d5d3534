/*
 * Per-tick state payload with delta time and a wait flag, plus its by-ref callback.
 */
namespace Core
{
    public struct StateUpdateData
    {
        public SimpleState state;
        public float deltaTime;
        public bool wait;
        public StateParams param;
    }

    public delegate void StateUpdate(ref StateUpdateData data);
}
