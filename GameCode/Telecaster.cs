/*
 * A message bus in which listeners register actions under an int id, given directly or taken from
 * a string's or a type's hash code. Sending calls every action in that id's list with the payload.
 * A list holds at most one receiver per non-null target, while null-target registrations always
 * add a new receiver. SendT casts each receiver to Receiver<T>, so a payload type that differs
 * from the registered one throws inside the loop. Some removals are deferred to the next frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using UniRx;
using UnityEngine;

namespace GameCode
{
    public class Telecaster : ClassGameSystem<Telecaster>
    {
        private Dictionary<int,List<Receiver>> _listeners;
        #region implement ClassSingleton
        /// <summary>
        /// This is static but created in OnAwake and disposed in OnDestroy; it holds the pending
        /// next-frame removals.
        /// </summary>
        private static CompositeDisposable _disposer;
        protected override void OnAwake()
        {
            _listeners = new Dictionary<int, List<Receiver>>(128);
            _disposer = new CompositeDisposable();
        }
        #endregion
        #region utility
        /// <summary>
        /// Targets are matched by reference. The cast throws if that target was registered under
        /// this id with a different T.
        /// </summary>
        private Receiver<T> FindOfTarget<T>(List<Receiver> list, object target)
        {
            if (target == null)
            {
                return null;
            }
            
            foreach (var v in list)
            {
                if (v.target == target)
                {
                    return (Receiver<T>)v;
                }
            }
            
            return null;
        }
        #endregion
        #region system function
        /// <summary>
        /// Ids from types, strings and plain ints share one key space.
        /// </summary>
        public void Register(int id, Action<object> action, object target = null, bool replace = true)
        {
            Register<object>(id, action, target, replace);
        }
        public void Register<T>(Action<T> action, object target = null, bool replace = true)
        {
            Register(typeof(T).GetHashCode(), action, target, replace);
        }

        public void Register<T>(string id, Action<T> action, object target = null, bool replace = true)
        {
            Register(id.GetHashCode(), action, target, replace);
        }
        /// <summary>
        /// An existing receiver for the same target keeps its old action when replace is false;
        /// otherwise its action is swapped in place, so its position in the list is kept.
        /// </summary>
        public void Register<T>(int id, Action<T> action, object target = null, bool replace = true)
        {
            List<Receiver> receivers;
            if (!_listeners.TryGetValue(id, out receivers))
            {
                _listeners[id] = receivers = new List<Receiver>(32);
            }
            
            var receiver = FindOfTarget<T>(receivers, target);
            if (receiver != null)
            {
                if(replace) receiver.action = action;
            }
            else
            {
                receiver= new Receiver<T>
                {
                    id = id,
                    action = action,
                    target = target
                };
                receivers.Add(receiver);
            }
        }
        /// <summary>
        /// The removal is deferred so that a handler calling it during SendT does not change the
        /// list that SendT is iterating with foreach.
        /// </summary>
        public void UnRegisterOnNextFrame(int id, object target)
        {
            Observable.NextFrame().Subscribe(unit =>
            {
                UnRegisterByTarget(id, target);
            }).AddTo(_disposer);
        }

        public void UnRegisterByTarget(int id, object target)
        {
            if (target == null)
            {
                return;
            }
            if (_listeners.TryGetValue(id, out var receivers))
            {
                for (int i = 0; i < receivers.Count; i++)
                {
                    if (receivers[i].target == target)
                    {
                        // Stepping i back keeps the index on the element that shifted into the
                        // removed slot.
                        receivers.RemoveAt(i--);
                    }
                }
            }
        }

        public void UnRegisterByTarget<T>(object target)
        {
            UnRegisterByTarget(typeof(T).GetHashCode(), target);
        }
        public void UnRegisterAllByTarget(object target)
        {
            if (target == null)
            {
                return;
            }
            Observable.NextFrame().Subscribe(unit =>
            {
                // Iterates a snapshot of the values, so lists that are added or removed meanwhile
                // do not disturb the loop.
                foreach (var list in _listeners.Values.ToArray() )
                {
                    list.RemoveAll(r=>r.target == target);
                }
            }).AddTo(_disposer);
        }
        public void UnRegister<T>(Action<T> action = null)
        {
            UnRegister(typeof(T).GetHashCode(), action);
        }
        public void UnRegister(int id, Action<object> action = null)
        {
            UnRegister<object>(id, action);
        }
        /// <summary>
        /// A null action removes the whole id. Otherwise receivers are removed by delegate
        /// equality, and the cast throws if the list mixes payload types.
        /// </summary>
        public void UnRegister<T>(int id, Action<T> action = null)
        {
            List<Receiver> receivers;
            if (_listeners.TryGetValue(id, out receivers))
            {
                if(action == null)
                {
                    _listeners.Remove(id);
                    return;
                }
                receivers.RemoveAll(r=> ((Receiver<T>)r).action == action);
            }
        }

        /// <summary>
        /// One try wraps the whole loop, so an exception in one receiver, or a failed cast, is
        /// logged and skips every receiver after it.
        /// </summary>
        public void SendT<T>(int id, T payload = default)
        {
            if (_listeners.TryGetValue(id, out var receivers))
            {
                try
                {
                    foreach (var receiver in receivers)
                    {
                        ((Receiver<T>)receiver).action?.Invoke(payload);
                    }
                }
                catch (Exception e)
                {
                    Core.Utility.Error(e);
                }
            }
        }
        public void SendT<T>(T payload = default)
        {
            SendT(typeof(T).GetHashCode(), payload);
        }
        public void SendT<T>(string msgName, T payload = default)
        {
            SendT(msgName.GetHashCode(), payload);
        }
        /// <summary>
        /// This goes through SendT&lt;object&gt;, so it fits only receivers registered with an
        /// Action&lt;object&gt;.
        /// </summary>
        public void Send(int id, object token = null)
        {
            SendT(id, token);
        }
        #endregion

        /// <summary>
        /// Disposing the static disposer also cancels any next-frame removals still pending.
        /// </summary>
        protected override void OnDestroy()
        {
           _listeners.Clear();
           _disposer.Dispose();
        }
    }
    public class Receiver<T> : Receiver
    {
        public Action<T> action;
    }
    /// <summary>
    /// The non-generic base lets one list hold receivers of different payload types.
    /// </summary>
    public class Receiver
    {
        public int id;
        public object target;
    }
}
