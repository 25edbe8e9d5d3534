/*
 * Payload and by-ref callback signature for a finished state.
 */
namespace Core
{
    public struct StateCompleteData
    {
        public SimpleState state;
        public StateParams param;
    }

    public delegate void StateComplete(ref StateCompleteData data);
}
