// Stand-in for UniRx's main-thread dispatcher: a hidden MonoBehaviour on the frame loop that runs timers, coroutines and scheduled actions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx
{
    internal sealed class FrameLoop : MonoBehaviour
    {
        private sealed class Tick
        {
            public Func<float, bool> step;
            public int frame;
            public bool disposed;
        }

        private static FrameLoop s_Instance;

        [NonSerialized] private readonly List<Tick> m_Ticks = new List<Tick>();
        [NonSerialized] private readonly ConcurrentQueue<Action> m_Actions = new ConcurrentQueue<Action>();

        /// <summary>The runner of this world; a new one is made after the old one was destroyed (e.g. by Player.Reset).</summary>
        public static FrameLoop Instance
        {
            get
            {
                if (!s_Instance)
                {
                    var go = new GameObject("UniRx.FrameLoop");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<FrameLoop>();
                }
                return s_Instance;
            }
        }

        /// <summary>Calls step(Time.deltaTime) once a frame from the next frame on, until it returns true or is disposed.</summary>
        public IDisposable AddTick(Func<float, bool> step)
        {
            var tick = new Tick { step = step, frame = Time.frameCount };
            m_Ticks.Add(tick);
            return Disposable.Create(() => tick.disposed = true);
        }

        /// <summary>Runs the action in the runner's next Update.</summary>
        public IDisposable Post(Action action)
        {
            var cancelled = false;
            m_Actions.Enqueue(() =>
            {
                if (!cancelled) action();
            });
            return Disposable.Create(() => cancelled = true);
        }

        private void Update()
        {
            var count = m_Actions.Count;
            for (var i = 0; i < count && m_Actions.TryDequeue(out var action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (var tick in m_Ticks.ToArray())
            {
                if (tick.disposed)
                {
                    m_Ticks.Remove(tick);
                    continue;
                }
                if (tick.frame == Time.frameCount) continue;
                bool done;
                try
                {
                    done = tick.step(Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                }
                if (done) m_Ticks.Remove(tick);
            }
        }
    }
}
