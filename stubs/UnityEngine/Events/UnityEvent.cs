// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with 0-3 arguments (runtime listeners; no persistent calls are serialized here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>The listener list shared by every UnityEvent; Invoke calls the listeners that were there when it began.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> m_Listeners;

        private List<Delegate> Listeners => m_Listeners ??= new List<Delegate>();

        internal void Add(Delegate listener)
        {
            if (listener != null) Listeners.Add(listener);
        }

        internal void Remove(Delegate listener)
        {
            if (listener != null) Listeners.RemoveAll(l => l.Equals(listener));
        }

        internal Delegate[] Snapshot() => m_Listeners == null ? Array.Empty<Delegate>() : m_Listeners.ToArray();

        public void RemoveAllListeners() => m_Listeners?.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in Snapshot()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Snapshot()) call(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);

        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in Snapshot()) call(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);

        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> call in Snapshot()) call(arg0, arg1, arg2);
        }
    }
}
