/*
 * Payload and by-ref callback signature for leaving a state.
 */
namespace Core
{
    public struct StateExitData
    {
        public SimpleState state;
        public StateParams param;
    }

    public delegate void StateExit(ref StateExitData data);
}
