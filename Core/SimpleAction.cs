/*
 * Wraps one multicast callback that can be limited to a number of calls, after which all of its
 * handlers are dropped together.
 */
using System;

namespace Core
{
    public class SimpleAction : SimpleAction<object>
    {
    }
    
    public class SimpleAction<T>
    {
        private Action<T> _action;
        private int       _callTimes = 0;

        /// <summary>
        /// Removing before adding stops a handler from being registered twice. The call limit is
        /// shared by every handler and is replaced on each Add.
        /// </summary>
        public void Add        (Action<T> function, int times = -1)        { _action -= function; _action += function;  _callTimes = times;}
        public void AddEphemeral(Action<T> function)                       { Add(function, 1); }
        
        public void Call (T value)
        {
            _action?.Invoke(value);
            if(_callTimes > 0)
            {
                _callTimes --;
                
                if(_callTimes <= 0)
                    _action = null;
            }
        }

        public void Clear()
        {
            _action     = null;
            _callTimes = 0;
        }
    }
}
