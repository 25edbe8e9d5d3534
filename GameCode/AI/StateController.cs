/*
 * Builds a layered state machine for an actor from the StateInfo arrays set in the inspector, and
 * gives subclasses protected helpers to fire, find, break and tick states. Awake creates the
 * ManagedState and then calls RegisterStates. That turns each StateData into a StateEntry through
 * StateExtension.BuildState, adds it to its layer and puts it in a group when group is nonzero.
 * Subclasses must call UpdateStates every frame to advance the managed states. Every helper relies
 * on Awake having already run.
 */
using System;
using Core;
using UnityEngine;

namespace GameCode.AI {
    public class StateController : EngineActorController, IState {
        [SerializeField] protected StateInfo[] states;
        private ManagedState _managedState;

        /// <summary>
        /// Returns null when no state is registered on that layer, because of the null-conditional.
        /// </summary>
        protected SimpleState FindStateOfLayer(int layer) => _managedState.FindStateOfLayer(layer)?.state;

        protected SimpleState FireState(int stateId, StateParams p, bool log = false) => _managedState.FireState(stateId, p, log);

        /// <summary>
        /// Uses the default StateParams, with logging off.
        /// </summary>
        protected void FireState(int stateId) => FireState(stateId, StateParams.def);

        /// <summary>
        /// The index is a position in the managed list, not a state id.
        /// </summary>
        protected SimpleState FindState(int index) => _managedState.managedStates[index].state;

        /// <summary>
        /// Returns false when nothing is registered for the id. Otherwise the found state is asked
        /// about that id itself.
        /// </summary>
        protected bool IsState(int stateId) {
            SimpleState state = GetState(stateId);
            if (state is null) return false;
            return state.IsState(stateId);
        }

        /// <summary>
        /// Works like IsState but hands back the state object. It returns null in both cases where
        /// IsState would return false.
        /// </summary>
        protected SimpleState IsStateAndReturn(int stateId) {
            SimpleState state = GetState(stateId);
            if (state is null) return null;
            if (!state.IsState(stateId)) return null;
            return state;
        }

        protected SimpleState GetState(int id) => _managedState.GetState(id);

        protected void AddState(StateEntry stateEntry, int layer = -1) => _managedState.AddState(layer, stateEntry);

        protected bool BreakState(int id) => _managedState.GetState(id).Break();

        /// <summary>
        /// Searches the infos in order and returns the first entry with this id, so the same id in
        /// a later info is never reached. Returns null if no entry matches.
        /// </summary>
        protected StateData FindStateData(int id) {
            foreach (StateInfo stateInfo in states) {
                StateData f = stateInfo.Find(id);
                if (f != null) return f;
            }
            return null;
        }

        /// <summary>
        /// Allows every pair of states; overrides can restrict this.
        /// </summary>
        public virtual bool CanTransition(StateEntry currState, StateEntry nextState) => true;

        /// <summary>
        /// Overrides must call base first, since every helper uses _managedState.
        /// </summary>
        protected virtual void Awake() {
            _managedState = new ManagedState();
            RegisterStates();
        }

        protected virtual void RegisterStates() {
            foreach (StateInfo stateInfo in states) {
                foreach (StateData stateData in stateInfo.data) {
                    var state = StateExtension.BuildState(this, stateData);
                    var simpleState = _managedState.AddState(stateData.layer, state);
                    // A group of 0 means the state joins no group.
                    if (stateData.group != 0) simpleState.AddState2Group(stateData.group, stateData.stateId);
                }
            }
        }

        /// <summary>
        /// Count is read once before the loop, so a state added during this tick is not updated
        /// until the next tick.
        /// </summary>
        protected void UpdateStates(float deltaTime) {
            int count = _managedState.managedStates.Count;
            for (int i = 0; i < count; i++) {
                _managedState.managedStates[i].state.Update(deltaTime);
            }
        }
    }

    [Serializable]
    public class StateData {
        public int stateId;
        public string stateName;
        public int layer;
        public int group;
        public bool completeExit;
        public MonoBehaviour target;
        [Tooltip("-1f=无限")] public float timeLength = -1;
    }

    [Serializable]
    public class StateInfo {
        public StateData[] data;

        /// <summary>
        /// Linear search that returns the first match, or null.
        /// </summary>
        public StateData Find(int id) {
            int i = 0;
            StateData ret;
            for (int len = data.Length; i < len; i++) {
                ret = data[i];
                if (ret.stateId == id) return ret;
            }
            return null;
        }
    }

    public static class StateExtension {
        public static StateEntry BuildState(this MonoBehaviour target, StateData data) {
            // A target set on the data replaces the behaviour passed in, so the entry is built
            // against that other component.
            target = data.target != null ? data.target : target;
            _ = data.stateName;
            var entry = target.BuildState(data.stateId, data.stateName);
            entry.exitWhenComplete = data.completeExit;
            entry.length = data.timeLength;
            return entry;
        }
    }
}
