/*
 * Receives an integer mood value from other code.
 */
namespace GameCode.AI
{
    public interface IMood
    {
        void SetMood(int mood);
    }
}
