/*
 * Defines the per-transition parameters, the StateEntry record with its timer and callback hooks,
 * global settings, and reflection helpers that build entries from an enum. Each enum member name
 * becomes a persistent entry whose hooks are bound to non-public instance methods named On, then
 * the member name, then Start, Enter, Update, FixedUpdate, Exit or Complete. These methods are
 * searched for on the target's type and then on each base type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
namespace Core
{
    public struct StateParams
    {
        public bool restart;
        public bool updateOnStart;
        public object token;
        /// <summary>
        /// All fields are off or null, the same as default(StateParams).
        /// </summary>
        public static StateParams def = new StateParams { restart = false, updateOnStart = false, token = null };
    }
    public class StateEntry
    {
        public int id;
        public float length;
        public float timer;
        public object token;
        public bool updateNow;
        public bool restart;
        public bool isCompleted;
        public bool exitWhenComplete;
        /// <summary>
        /// Raised by Reset on every entry or re-fire and zeroed by OnEnd; during onStart it is
        /// still 0 on a first entry, and during onEnter it is already 1.
        /// </summary>
        public int enterCount;
        public Action onStart;
        public Action onEnd;
        public Action onEnter;
        public Action<float> onUpdate;
        public Action<float> onFixedUpdate;
        public Action onComplete;
        public Action onExit;
        public bool FirstEnter => enterCount == 0;
        /// <summary>
        /// Can pass 1: with length 1 and steps of 0.4 the timer reaches 1.2 before completion;
        /// persistent or zero-length states give 0.
        /// </summary>
        public float Percent {
            get {
                if (length > 0)
                    return timer / length;
                return 0;
            }
        }
        public bool IsPersist ()
        {
            return length < 0;
        }
        public void SetComplete ()
        {
            if (isCompleted)
                return;
            if (length < 0)
            {
                Dbg.Error ("State SetComplete not allow for persist state");
                return;
            }
            // Only moves the timer to the end; isCompleted and onComplete follow at the next
            // Complete check.
            timer = length;
        }
        public bool Complete (float deltaTime)
        {
            if (isCompleted)
                return false;
            // A negative length means persistent: onUpdate runs on every call and the state never
            // completes, while a length of 0 completes on the first call without any onUpdate.
            if (length < 0)
            {
                OnUpdate (deltaTime);
                return false;
            }
            else if (timer >= length)
            {
                return true;
            }
            OnUpdate (deltaTime);
            timer += deltaTime;
            return false;
        }
        public void Reset ()
        {
            timer = 0;
            enterCount++;
            isCompleted = false;
        }
        public void OnStart ()
        {
            onStart?.Invoke ();
        }
        public void OnEnd ()
        {
            enterCount = 0;
            onEnd?.Invoke ();
        }
        public void OnExit ()
        {
            isCompleted = false;
            onExit?.Invoke ();
        }
        public void OnEnter ()
        {
            onEnter?.Invoke ();
        }
        public void OnUpdate (float delta)
        {
            if (isCompleted)
                return;
            onUpdate?.Invoke (delta);
        }
        public void OnComplete ()
        {
            isCompleted = true;
            onComplete?.Invoke ();
        }
    }
    public class StateGlobalSettings
    {
        public object token;
        public IntPtr data;
        public float timeLength;
        public void Clear ()
        {
            token = null;
            allowNullState = true;
        }
        public bool allowNullState = true;
    }
    public static class StateExtension
    {
        /// <summary>
        /// For a member named Idle, the hooks bind to OnIdleStart, OnIdleEnter, OnIdleUpdate(float)
        /// and so on; length -1 makes the state persistent, and onEnd is never looked up, so it
        /// stays null.
        /// </summary>
        public static StateEntry BuildState (this object target, int id, string name)
        {
            var methodIndex = name;
            return new StateEntry
            {
                id = id,
                length = -1,
                onStart = GetMethod<Action> ("On" + methodIndex + "Start", target),
                onEnter = GetMethod<Action> ("On" + methodIndex + "Enter", target),
                onUpdate = GetMethod<Action<float>> ("On" + methodIndex + "Update", target),
                onFixedUpdate = GetMethod<Action<float>> ("On" + methodIndex + "FixedUpdate", target),
                onExit = GetMethod<Action> ("On" + methodIndex + "Exit", target),
                onComplete = GetMethod<Action> ("On" + methodIndex + "Complete", target),
            };
        }
        public static void RegisterEnums<T> (this SimpleState state, object target)
        {
            var states = RegisterEnums<T> (target);
            foreach (var i in states)
            {
                state.AddState (i);
            }
        }
        public static SimpleState CreateStateEnums<T> (this object target)
        {
            // Materialized first so the count can size the machine; the machine has no IState, so
            // every transition passes.
            var state = RegisterEnums<T> (target).ToArray ();
            var o = new SimpleState (state.Length);
            foreach (var i in state)
            {
                o.AddState (i);
            }
            return o;
        }
        public static IEnumerable<StateEntry> RegisterEnums<T> (object target)
        {
            var names = Enum.GetNames (typeof (T));
            foreach (var name in names)
            {
                // The unboxing cast requires an enum whose underlying type is int; aliased names
                // that share a value give entries with equal ids, and AddState keeps the first
                // one.
                yield return target.BuildState ((int) System.Enum.Parse (typeof (T), name), name);
            }
        }
        static T GetMethod<T> (string methodName, object target) where T : Delegate
        {
            Type t = target.GetType ();
            while (t != null)
            {
                // NonPublic without Public finds only non-public methods, and private methods of a
                // base type are not visible from a derived type, hence the walk up BaseType.
                MethodInfo method = t.GetMethod (methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
                if (method != null)
                {
                    try
                    {
                        // A method whose signature does not fit the delegate type throws here; the
                        // error goes to e.Error with the method name, and the hook stays null.
                        var d = Delegate.CreateDelegate (typeof (T), target, method);
                        return (T) (object) d;
                    }
                    catch (Exception e)
                    {
                        e.Error (methodName);
                        return null;
                    }
                }
                t = t.BaseType;
            }
            return null;
        }
    }
}
