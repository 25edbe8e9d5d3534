/*
 * Decides whether a transition between two state entries is allowed.
 */
namespace Core
{
    public interface IState
    {
        bool CanTransition(StateEntry currState, StateEntry nextState);
    }
}
