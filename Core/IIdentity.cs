/*
 * Exposes an integer Id for the implementing object.
 */
namespace Core
{
    public interface IIdentity
    {
        int Id { get; }
    }
}
