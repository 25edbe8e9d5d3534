/*
 * Pairs the previous and current state entries of a state change.
 */
namespace Core
{
    public struct StateChangeData
    {
        public StateEntry prev;
        public StateEntry curr;
    }
}
