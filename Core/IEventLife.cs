/*
 * A single flag telling whether the implementing object is still alive.
 */
namespace Core
{
    public interface IEventLife
    {
        bool IsAlive { get; }
    }
}
