// Stand-in for Unity's engine internals: message dispatch by name, the coroutine scheduler, the main-thread
// SynchronizationContext and the serialized-field copy that Instantiate uses.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine.StandIn
{
    /// <summary>Messages (Awake, Update, OnDestroy …) are private methods found by name, as Unity finds them.</summary>
    internal static class Messages
    {
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo[]> s_Cache = new ConcurrentDictionary<(Type, string), MethodInfo[]>();

        private static MethodInfo[] Find(Type type, string name)
        {
            return s_Cache.GetOrAdd((type, name), key =>
            {
                for (var t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    var found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == key.Item2 && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !m.IsAbstract)
                        .ToArray();
                    if (found.Length > 0) return found;
                }
                return Array.Empty<MethodInfo>();
            });
        }

        public static bool Send(Object target, string name, object arg) => Invoke(target, name, arg, out _);

        public static object SendWithResult(Object target, string name) => Invoke(target, name, null, out var result) ? result : null;

        private static bool Invoke(Object target, string name, object arg, out object result)
        {
            result = null;
            var methods = Find(target.GetType(), name);
            if (methods.Length == 0) return false;
            var method = methods.FirstOrDefault(m => m.GetParameters().Length == (arg == null ? 0 : 1)) ?? methods[0];
            var args = method.GetParameters().Length == 0 ? null : new[] { arg };
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            return true;
        }

        public static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>The coroutines of every MonoBehaviour, run by the frame loop.</summary>
    internal static class Coroutines
    {
        internal enum Phase { Update, EndOfFrame }

        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        public static void Stop(Coroutine co)
        {
            co.m_Done = true;
            s_Running.Remove(co);
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_Running.Where(c => c.m_Owner == owner && c.m_Root == routine).ToArray()) Stop(co);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_Running.Where(c => c.m_Owner == (object)owner).ToArray()) Stop(co);
        }

        public static void Clear()
        {
            foreach (var co in s_Running) co.m_Done = true;
            s_Running.Clear();
        }

        public static void Run(Phase phase)
        {
            foreach (var co in s_Running.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_WaitEndOfFrame != (phase == Phase.EndOfFrame)) continue;
                if (!IsReady(co)) continue;
                Advance(co);
            }
        }

        private static bool IsReady(Coroutine co)
        {
            if (co.m_WaitEndOfFrame) return co.m_ResumeFrame <= Time.frameCount;
            if (co.m_ResumeFrame > Time.frameCount) return false;
            switch (co.m_WaitingOn)
            {
                case null:
                    return true;
                case WaitForSeconds w:
                    return Time.time >= co.m_ResumeTime;
                case Coroutine other:
                    return other.m_Done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        private static void Advance(Coroutine co)
        {
            co.m_WaitingOn = null;
            co.m_WaitEndOfFrame = false;
            while (!co.m_Done)
            {
                if (!co.m_Owner)
                {
                    Stop(co);
                    return;
                }
                var top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Stop(co);
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Stop(co);
                        return;
                    }
                    continue;
                }
                var current = top.Current;
                co.m_ResumeFrame = Time.frameCount + 1;
                switch (current)
                {
                    case null:
                        return;
                    case WaitForSeconds w:
                        co.m_WaitingOn = w;
                        co.m_ResumeTime = Time.time + w.m_Seconds;
                        co.m_ResumeFrame = Time.frameCount + 1;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_WaitEndOfFrame = true;
                        co.m_ResumeFrame = Time.frameCount;
                        return;
                    case Coroutine other:
                        co.m_WaitingOn = other;
                        co.m_ResumeFrame = Time.frameCount;
                        return;
                    case AsyncOperation op:
                        co.m_WaitingOn = op;
                        co.m_ResumeFrame = Time.frameCount;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }
    }

    /// <summary>A single-thread context like Unity's: continuations posted from anywhere run on the frame loop.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private int m_ThreadId = -1;

        public void Bind() => m_ThreadId = Environment.CurrentManagedThreadId;

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == m_ThreadId) d(state);
            else
            {
                using var done = new ManualResetEventSlim();
                m_Queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state));
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Pump()
        {
            var count = m_Queue.Count;
            for (var i = 0; i < count && m_Queue.TryDequeue(out var item); i++)
            {
                var (callback, state) = item;
                Messages.Call(() => callback(state));
            }
        }

        public void Clear()
        {
            while (m_Queue.TryDequeue(out _)) { }
        }
    }

    /// <summary>Copies what Unity serializes (public and [SerializeField] fields) from one object to its copy.</summary>
    internal static class Serialization
    {
        private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        public static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) break;
                var engineType = t.Assembly == s_EngineAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsCopied(f.FieldType)) continue;
                    f.SetValue(target, Copy(f.GetValue(source), f.FieldType, map));
                }
            }
        }

        private static bool IsCopied(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(type)) return true;
            // An array of arrays passes this check by recursion and gets copied, and the next line
            // does the same for a list of lists. Unity's serializer skips such nested containers,
            // so its Instantiate does not copy these fields.
            if (type.IsArray) return IsCopied(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsCopied(type.GetGenericArguments()[0]);
            // Any struct is copied here, marked [Serializable] or not, while Unity serializes a
            // custom struct only when it is marked [Serializable], so its Instantiate leaves an
            // unmarked struct field uncopied.
            return type.IsSerializable || type.IsValueType;
        }

        private static object Copy(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var elementType = array.GetType().GetElementType();
                    var copy = Array.CreateInstance(elementType, array.Length);
                    for (var i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), elementType, map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var itemType = value.GetType().GetGenericArguments()[0];
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Copy(item, itemType, map));
                    return newList;
            }
            var valueType = value.GetType();
            if (valueType.IsPrimitive || valueType.IsEnum) return value;
            var clone = valueType.IsValueType ? value
                : valueType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(valueType, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(valueType);
            if (!valueType.IsValueType) CopyFields(value, clone, map);
            return clone;
        }
    }
}
