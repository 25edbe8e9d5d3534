/*
 * A resettable pooled item whose active state can be read and set.
 */
namespace Core
{
    public interface IPoolObject : IPoolReset
    {
        bool IsActive();
        void SetActive(bool value);
    }
}
