/*
 * Runs a state machine with one current state over StateEntry objects keyed by integer ids, plus
 * optional groups that are entered and exited as the current state's group memberships change.
 * Callers register states, fire transitions by id, entry or index, and call Update each frame with
 * a time step that is scaled and fed to the current state's timer. A timed state that runs out is
 * marked complete and, if asked, moves on to nextState. Every transition passes the optional
 * IState gate in FireState, then GotoState runs group exits, the old state's exit and end, the new
 * state's start and enter, group enters, and finally notifies listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Core
{
    public class SimpleState
    {
        public StateEntry current;
        public StateEntry defaultState;
        public StateEntry lastState;
        /// <summary>
        /// Target used by Update when a state with exitWhenComplete finishes, and by FireNextState.
        /// </summary>
        public StateEntry nextState;
        /// <summary>
        /// Holds the requested target only while FireState runs and is null otherwise; GotoState
        /// compares against it to notice a transition started from inside exit callbacks.
        /// </summary>
        public StateEntry headState;
        public readonly List<StateEntry> states;
        public readonly StateGlobalSettings setting;
        public readonly List<StateEntry> groups;
        /// <summary>
        /// Scaled seconds since the last transition; GotoState resets it to 0, but re-firing the
        /// current state without restart does not.
        /// </summary>
        public float stateTimeLast;
        /// <summary>
        /// Maps a state id to the ids of every group that state belongs to; a state with no entry
        /// here is in no group.
        /// </summary>
        readonly Dictionary<int, HashSet<int>> m_StateGroups;
        Dictionary<int, HashSet<int>> m_GroupStates;
        readonly IState m_Stater;
        float m_DeltaTime;
        readonly HashSet<int> m_ExitGroups;
        readonly HashSet<int> m_EnterGroups;
        /// <summary>
        /// Entered groups that have an onUpdate; they are ticked at the start of each Update.
        /// </summary>
        readonly List<StateEntry> m_UpdateGroups;
        public event Action<StateChangeData> StateChanged;
        /// <summary>
        /// Multiplies every Update step and stays in effect across transitions until ScaleState
        /// sets it again.
        /// </summary>
        float _timeScale = 1;
        /// <summary>
        /// count only sets the initial list capacity; without an IState every transition is
        /// allowed.
        /// </summary>
        public SimpleState (int count)
        {
            setting = new StateGlobalSettings ();
            states = new List<StateEntry> (count);
            groups = new List<StateEntry> (count);
            m_StateGroups = new Dictionary<int, HashSet<int>> ();
            m_ExitGroups = new HashSet<int> ();
            m_EnterGroups = new HashSet<int> ();
            m_UpdateGroups = new List<StateEntry> ();
        }
        public SimpleState (IState stater, int count) : this (count)
        {
            m_Stater = stater;
        }
        /// <summary>
        /// Returns 0 when no state is current, which cannot be told apart from a current state
        /// whose id is 0.
        /// </summary>
        public int CurrId => current?.id ?? 0;
        /// <summary>
        /// 设置或获取状态
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public StateEntry this [int key] {
            get => FindStateEntry (key);
            set => SetStateInfo (key, value);
        }
        public int StateCount => states.Count;
        /// <summary>
        /// 目前是否在某状态
        /// </summary>
        /// <returns></returns>
        public bool HasState () => current != null;
        public bool IsState (int stateId)
        {
            return current != null && current.id == stateId;
        }
        public bool IsGroup (int group)
        {
            if (current == null) return false;
            if (m_StateGroups.TryGetValue (current.id, out var gs))
            {
                if (gs.Contains (group))
                    return true;
            }
            return false;
        }
        public bool IsState (int[] ids)
        {
            for (var i = 0; i < ids.Length; i++)
            {
                if (IsState (ids[i]))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Bitmask test: with current id 6 (binary 110), value 2 gives true and value 1 gives
        /// false.
        /// </summary>
        public bool IsStateBit (int value)
        {
            return current != null && (current.id & value) != 0;
        }
        public bool IsDefault ()
        {
            return current != null && current.id == defaultState.id;
        }
        public bool IsPersist ()
        {
            return current != null && current.IsPersist ();
        }
        public bool LastIs (int state)
        {
            return lastState != null && lastState.id == state;
        }
        public bool HeadIs (int state)
        {
            return headState != null && headState.id == state;
        }
        public bool IsComplete ()
        {
            return current?.isCompleted ?? false;
        }
        public bool LastGroupIs (int groupId)
        {
            if (lastState == null) return false;
            if (m_StateGroups.TryGetValue (lastState.id, out var gs))
            {
                if (gs.Contains (groupId)) return true;
            }
            return false;
        }
        public object GetToken ()
        {
            return current?.token;
        }
        public T GetToken<T> ()
        {
            return (T) GetToken ();
        }
        /// <summary>
        /// Makes the entry current directly, with no start, enter, group or change callbacks.
        /// </summary>
        public void AddDefaultState (StateEntry stateEntry)
        {
            AddState (stateEntry);
            defaultState = stateEntry;
            current = nextState = defaultState;
        }
        public void SetFirstAsDefault ()
        {
            // Requires at least one registered state; unlike AddDefaultState, it leaves current
            // untouched.
            nextState = defaultState = states[0];
        }
        public void SetNextState (int id)
        {
            var state = FindStateEntry (id);
            if (state != null)
                nextState = state;
        }
        public void Clear ()
        {
            // Forgets the current position and the active groups without running any exit
            // callbacks; registered states and groups stay.
            current = null;
            nextState = null;
            headState = null;
            lastState = null;
            m_EnterGroups.Clear ();
            m_ExitGroups.Clear ();
            m_UpdateGroups.Clear ();
        }
        public StateEntry FindGroup (int groupId)
        {
            for (var i = 0; i < groups.Count; i++)
            {
                var group = groups[i];
                if (group.id == groupId)
                    return group;
            }
            return null;
        }
        public void AddGroup (int groupId, StateEntry entry)
        {
            if (FindGroup (groupId) != null)
            {
                Debug.LogError ("group exists:" + groupId);
                return;
            }
            // Overwrites the entry's id and sets length to -1, so a group is always a persistent
            // entry that never completes by time.
            entry.id = groupId;
            entry.length = -1;
            groups.Add (entry);
        }
        public void AddState2Group (int groupId, int stateId)
        {
            // A state may belong to several groups; group ids are not checked here, and ids with
            // no matching AddGroup entry are skipped on enter and exit.
            if (!m_StateGroups.TryGetValue (stateId, out var states))
            {
                states = new HashSet<int> ();
                m_StateGroups[stateId] = states;
            }
            states.Add (groupId);
        }
        public void AddStates2Group (int groupId, params int[] stateId)
        {
            foreach (var i in stateId)
            {
                AddState2Group (groupId, i);
            }
        }
        //add or set
        public void AddState (StateEntry stateEntry)
        {
            for (var i = 0; i < states.Count; i++)
            {
                var state = states[i];
                // An id already present keeps its existing entry and the new one is dropped;
                // AddOrSetStateInfo replaces instead.
                if (state != null && state.id == stateEntry.id)
                {
                    return;
                }
            }
            states.Add (stateEntry);
        }
        public void RemoveState (int stateId)
        {
            var state = FindStateEntry (stateId);
            if (state != null)
                states.Remove (state);
        }
        public StateEntry FindStateEntry (int stateId)
        {
            for (var i = 0; i < states.Count; i++)
            {
                var state = states[i];
                if (state != null && state.id == stateId)
                    return state;
            }
            return null;
        }
        public StateEntry FindStateEntryOfIndex (int index)
        {
            var count = states.Count;
            if (index >= 0 && index < count)
                return states[index];
            return null;
        }
        public void SetStateInfo (int stateId, StateEntry newState)
        {
            for (var i = 0; i < states.Count; i++)
            {
                var state = states[i];
                if (state != null && state.id == stateId)
                {
                    // Replaces only an existing id; an unknown id changes nothing.
                    states[i] = newState;
                    return;
                }
            }
        }
        public void AddOrSetStateInfo (StateEntry newState)
        {
            if (newState == null)
                return;
            for (var i = 0; i < states.Count; i++)
            {
                var state = states[i];
                if (state != null && state.id == newState.id)
                {
                    states[i] = newState;
                    return;
                }
            }
            AddState (newState);
        }
        public void Update (float deltaTime)
        {
            if (current == null)
                return;
            // Example: deltaTime 0.02 after ScaleState(0.5) advances the groups, the state timer
            // and stateTimeLast by 0.01.
            var delta = deltaTime * _timeScale;
            m_DeltaTime = delta;
            stateTimeLast += delta;
            //update entering groups
            {
                // Groups tick before the state through Complete, which for their -1 length only
                // calls onUpdate.
                for (var i = 0; i < m_UpdateGroups.Count; i++)
                {
                    m_UpdateGroups[i].Complete (delta);
                }
            }
            //update state
            if (current == null)
                return;
            // Callbacks may fire transitions, so after each call the code stops if current was
            // cleared or now has another id.
            var cid = current.id;
            // Complete reports true only on the call after the timer has reached length: with
            // length 1 and steps of 0.5, it updates at timer 0 and 0.5 and returns true on the
            // third Update.
            var complete = current.Complete (delta);
            if (current == null)
                return;
            if (cid != current.id)
                return;
            if (complete)
            {
                // OnComplete sets isCompleted, so later Updates get false from Complete and the
                // completion fires once per entry.
                current.OnComplete ();
                if (current == null)
                    return;
                if (cid != current.id)
                    return;
                // With exitWhenComplete off, the state stays current without onUpdate calls until
                // something else fires a transition.
                if (current.exitWhenComplete)
                    FireState (nextState);
            }
        }
        public bool FireNextState ()
        {
            return FireState (nextState);
        }
        public bool CanTransition (StateEntry state)
        {
            // With no IState gate or no current state, any target passes, including null;
            // allowNullState is only checked when the gate is consulted.
            if (m_Stater == null)
                return true;
            if (current == null)
                return true;
            if (!setting.allowNullState && state == null)
                return false;
            return m_Stater.CanTransition (current, state);
        }
        public void ScaleState (float scale)
        {
            if (current == null)
                return;
            // A scale set while no state is current is dropped.
            _timeScale = scale;
        }
        public bool Break ()
        {
            return FireState (null);
        }
        public bool FireStateOfIndex (int index, bool restart = true)
        {
            var state = FindStateEntryOfIndex (index);
            if (state == null)
            {
                return false;
            }
            // Lookup by index defaults to restart, so firing the current state by index replays
            // its full exit and enter.
            return FireState (state, new StateParams { restart = restart });
        }
        public bool FireState (StateEntry state)
        {
            return FireState (state, StateParams.def);
        }
        public bool FireState (int stateId)
        {
            return FireState (stateId, StateParams.def);
        }
        public bool FireState (int stateId, object token)
        {
            return FireState (stateId, new StateParams { token = token });
        }
        public bool FireState (int stateId, StateParams p)
        {
            var state = FindStateEntry (stateId);
            if (state == null)
            {
                Debug.LogError ("state null error:" + stateId);
                return false;
            }
            return FireState (state, p);
        }
        public bool FireStateRestart (int stateId)
        {
            return FireState (stateId, new StateParams { restart = true });
        }
        public bool FireStateNullable (int stateId)
        {
            // An unknown id becomes a null target, so this acts like Break instead of logging an
            // error.
            var state = FindStateEntry (stateId);
            return FireState (state, StateParams.def);
        }
        public bool FireState (StateEntry state, StateParams p)
        {
            if (state != null)
            {
                // The flags are written before the gate check, so a rejected call still leaves
                // them on the entry.
                state.restart = p.restart;
                state.updateNow = p.updateOnStart;
                state.token = p.token;
            }
            else 
            if (!setting.allowNullState)
            {
                return false;
            }
            if (!CanTransition (state))
            {
                return false;
            }
            headState = state;
            GotoState (state);
            // Returns true whenever the gate passes, even if a nested transition from an exit
            // callback replaced this one.
            headState = null;
            return true;
        }
        public void FireStateIfNot (int stateId)
        {
            if (!IsState (stateId))
            {
                FireState (stateId);
            }
        }
        public void Restart ()
        {
            if (current == null)
                return;
            FireState (current, new StateParams { restart = true });
        }
        void GroupTransition (StateEntry prev, StateEntry next)
        {
            // Computes the set differences of group memberships: if prev is in groups {1,2} and
            // next is in {2,3}, group 1 is exited, group 3 is entered and group 2 is left
            // untouched.
            m_ExitGroups.Clear ();
            m_EnterGroups.Clear ();

            HashSet<int> set1 = null;
            var has1 = prev != null && m_StateGroups.TryGetValue (prev.id, out set1);
            HashSet<int> set2 = null;
            var has2 = next != null && m_StateGroups.TryGetValue (next.id, out set2);
            if (has1)
            {
                if (!has2)
                {
                    foreach (var item in set1)
                        m_ExitGroups.Add (item);
                }
                else
                {
                    foreach (var item in set1)
                    {
                        if (!set2.Contains (item))
                            m_ExitGroups.Add (item);
                    }
                }
            }
            if (has2)
            {
                if (!has1)
                {
                    foreach (var item in set2)
                        m_EnterGroups.Add (item);
                }
                else
                {
                    foreach (var item in set2)
                    {
                        if (!set1.Contains (item))
                            m_EnterGroups.Add (item);
                    }
                }
            }
        }
        void EnteringGroups ()
        {
            foreach (var item in m_EnterGroups)
            {
                var group = FindGroup (item);
                if (group != null)
                {
                    group.OnEnter ();
                    // Only groups with onUpdate are added to the per-frame list; the others get
                    // just enter and exit.
                    if (group.onUpdate != null)
                    {
                        m_UpdateGroups.Add (group);
                    }
                }
            }
        }
        void ExitingGroups ()
        {
            foreach (var item in m_ExitGroups)
            {
                var group = FindGroup (item);
                if (group != null)
                {
                    group.OnExit ();
                    m_UpdateGroups.Remove (group);
                }
            }
        }
        void GotoState (StateEntry state)
        {
            // Firing the current state without restart only resets its timer, completion flag and
            // enter count; no exit, enter, group or change callbacks run.
            if (current == state && state != null && !state.restart)
            {
                state.Reset ();
                return;
            }
            // Groups leave before the old state's OnExit, and new groups enter after the new
            // state's OnEnter.
            GroupTransition (current, state);
            ExitingGroups ();
            if (current != null)
            {
                current.OnExit ();
                // OnEnd runs only when leaving for another state, so a restart keeps onEnd silent
                // and enterCount growing.
                if (current != state)
                    current.OnEnd ();
                // If an exit or end callback fired its own transition, that nested call changed
                // headState, so this call stops here and the nested target stands.
                if (state != headState)
                    return;
            }
            lastState = current;
            current = state;
            if (state != null)
            {
                // OnStart is skipped on a restart of the same state; Reset runs before OnEnter, so
                // onEnter sees enterCount already incremented.
                if (lastState != state)
                    state.OnStart ();
                state.Reset ();
                state.OnEnter ();
                EnteringGroups ();
                OnStateChange (state.id);
                StateChanged?.Invoke (new StateChangeData { prev = lastState, curr = state });
                // updateOnStart gives the state one OnUpdate with the step from the most recent
                // Update, unless a callback has already moved away.
                if (state.updateNow && current == state)
                {
                    current.OnUpdate (m_DeltaTime);
                }
            }
            stateTimeLast = 0;
        }
        /// <summary>
        /// Subclass hook called after the enter callbacks and before the StateChanged event.
        /// </summary>
        protected virtual void OnStateChange (int stateId)
        {
        }
    }
}
