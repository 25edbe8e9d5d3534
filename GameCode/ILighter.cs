/*
 * Hook called to tell an object that the light is changing.
 */
namespace GameCode
{
    public interface ILighter
    {
        void LightChanging();
    }
}
