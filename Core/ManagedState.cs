/*
 * Groups SimpleState machines by integer layer and keeps a lookup from each registered state id to
 * the SimpleState that holds it, so callers can fire a state by id without knowing its layer.
 * AddState creates a layer's SimpleState on first use and records the entry id. FireState and
 * GetState resolve through that lookup, while SetStateOfLayer and ClearStateOfLayer walk the layer
 * list directly.
 */
using System.Collections.Generic;

namespace Core
{
    public class ManagedState
    {
        public class StateData
        {
            public int layer;
            public SimpleState state;
        }
        
        private readonly Dictionary<int, SimpleState> _allStates;
        public readonly List<StateData> managedStates;

        public ManagedState()
        {
            _allStates    = new Dictionary<int, SimpleState>(128);
            managedStates = new List<StateData>(128);
        }

        public StateData FindStateOfLayer(int layer)
        {
            // Layers at or below zero are never matched, so each AddState call with such a layer
            // creates and appends a new StateData.
            if (layer <= 0) return null;
            foreach (var stateData in managedStates)
            {
                if (stateData.layer == layer) return stateData;
            }

            return null;
        }

        public void FireState(int stateId, bool log = false)
        {
            GetState(stateId,log)?.FireState(stateId);
        }

        public void SetStateOfLayer(int layer, int stateId)
        {
            foreach (var stateData in managedStates)
            {
                if (stateData.layer == layer)
                {
                    stateData.state.FireStateNullable(stateId);
                }
            }
        }

        public void ClearStateOfLayer(int layer)
        {
            SetStateOfLayer(layer, 0);
        }

        public SimpleState FireState(int stateId, StateParams p,bool log = false)
        {
            var state = GetState(stateId, log);
            state?.FireState(stateId, p);
            return state;
        }

        public SimpleState AddState(int layer, StateEntry entry)
        {
            StateData data = FindStateOfLayer(layer);
            if (data == null)
            {
                data = new StateData {state = new SimpleState(32), layer = layer};
                managedStates.Add(data);
            }

            data.state.AddState(entry);
            // A later entry with the same id overwrites this mapping, so that id then resolves to
            // the newer layer's state.
            _allStates[entry.id] = data.state;
            return data.state;
        }

        public SimpleState GetState(int stateId,bool log = false)
        {
            if (!_allStates.TryGetValue(stateId, out var state))
            {
                if(log)
                    Dbg.Error("state not found error:" + stateId);
                return null;
            }
            return state;
        }
    }
}
