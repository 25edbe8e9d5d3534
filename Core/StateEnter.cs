/*
 * Payload and by-ref callback signature for entering a state.
 */
namespace Core
{
    public struct StateEnterData
    {
        public SimpleState state;
        public StateParams param;
    }

    public delegate void StateEnter(ref StateEnterData data);
}
