/*
 * Receives a state change named by a string.
 */
namespace GameCode
{
    public interface IStateChanger
    {
        void OnChangeState(string state);
    }
}
