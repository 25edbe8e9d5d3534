/*
 * A pool that can destroy every object it holds.
 */
namespace Core
{
    public interface IPool
    {
        void DestroyAll();
    }
}
