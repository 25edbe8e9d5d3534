/*
 * Reset hook for pooled items, given an init flag and an index.
 */
namespace Core
{
    public interface IPoolReset
    {
        void PoolReset(bool init, int index);
    }
}
