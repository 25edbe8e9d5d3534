/*
 * Holds the current named state and passes each change to every IStateChanger on the same
 * GameObject, collected once in Awake. SetState skips a name equal to the current one and looks
 * the name up by exact match. When no entry matches, it takes the first entry flagged as fallback.
 * Listeners are told only when the chosen state is enabled.
 */
using System;
using UnityEngine;

namespace GameCode
{
    public class StateMaster : MonoBehaviour
    {
        [Serializable]
        public class Info
        {
            public string stateName;
            public bool fallback;
            public bool enabled = true;
        }

        public Info currentState;

        public Info[] states;

        IStateChanger[] _changers;

        void Awake()
        {
            _changers = GetComponents<IStateChanger>();
        }

        bool IsState( string stateName )
        {
            return currentState != null && string.Equals( currentState.stateName , stateName , StringComparison.Ordinal );
        }

        Info FindState( string stateName )
        {
            foreach (var item in states)
            {
                if (string.Equals( stateName , item.stateName , StringComparison.Ordinal ))
                    return item;
            }
            
            return null;
        }

        Info FallbackState()
        {
            foreach (var item in states)
            {
                if (item.fallback)
                    return item;
            }
            return null;
        }

        public void SetState( string state )
        {
            // Compares the requested name, not the resolved one. Asking again for an unknown name
            // resolves to the fallback and notifies again.
            if (IsState( state ))
                return;

            var newState = FindState( state );
         
            // Example: states {A, B(fallback)}. SetState("X") stores B and notifies with "B". With
            // no flagged entry, currentState becomes null and nothing is notified.
            if (newState == null)
                newState = FallbackState();
            
            currentState = newState;
            if (currentState == null)
                return;
            
            // A disabled state is still stored as current, so a repeated SetState with its name
            // returns early at the check above.
            if(!currentState.enabled)
                return;

            foreach (var changer in _changers)
            {
                changer.OnChangeState( currentState.stateName );
            }
        }
    }
}
