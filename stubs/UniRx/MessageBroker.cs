// Stand-in for UniRx's MessageBroker (publish/receive by message type), with the project's CreateDefault/Destroy session calls.
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace UniRx
{
    public sealed class MessageBroker : IDisposable
    {
        private static MessageBroker s_Default;

        private readonly Dictionary<Type, object> m_Subjects = new Dictionary<Type, object>();
        private readonly List<Action> m_Completes = new List<Action>();
        private bool m_Disposed;

        /// <summary>The broker of the current session; made on first use when none exists.</summary>
        public static MessageBroker Default => s_Default ??= new MessageBroker();

        /// <summary>Starts a session (Game.InitSystems): a fresh Default broker; the previous one, if any, is disposed.</summary>
        public static void CreateDefault()
        {
            s_Default?.Dispose();
            s_Default = new MessageBroker();
        }

        /// <summary>Ends the session (Game.DestroySystems): the Default broker is disposed (its receivers complete) and dropped.</summary>
        public static void Destroy()
        {
            s_Default?.Dispose();
            s_Default = null;
        }

        public void Publish<T>(T message)
        {
            if (m_Disposed) return;
            if (m_Subjects.TryGetValue(typeof(T), out var subject)) ((System.Reactive.Subjects.Subject<T>)subject).OnNext(message);
        }

        public IObservable<T> Receive<T>()
        {
            if (m_Disposed) return System.Reactive.Linq.Observable.Empty<T>();
            if (!m_Subjects.TryGetValue(typeof(T), out var subject))
            {
                var created = new System.Reactive.Subjects.Subject<T>();
                m_Subjects.Add(typeof(T), created);
                m_Completes.Add(created.OnCompleted);
                subject = created;
            }
            return ((System.Reactive.Subjects.Subject<T>)subject).AsObservable();
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            foreach (var complete in m_Completes) complete();
            m_Completes.Clear();
            m_Subjects.Clear();
        }
    }
}
