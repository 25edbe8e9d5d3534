/*
 * Base entry for state listeners. It holds a state name matched by exact ordinal comparison, so
 * "Open" and "open" differ. Its public hooks forward to overridable enter and exit methods.
 */
namespace GameCode
{
    [System.Serializable]
    public class StateData : IStateData
    {
        public string stateName;

        public string StateName
        {
            get => stateName;
            set => stateName = value;
        }

        public bool IsState(string state)
        {
            return string.Equals(state, stateName, System.StringComparison.Ordinal);
        }

        public void _StateEnter()
        {
            OnStateEnter();
        }

        protected virtual void OnStateEnter()
        {
        }

        public void _StateExit()
        {
            OnStateExit();
        }

        protected virtual void OnStateExit()
        {
        }
    }
}
