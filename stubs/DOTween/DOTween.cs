// Stand-in for DOTween's core: DOTween.To/ToAlpha/Sequence, Tween/Tweener/Sequence/TweenerCore, Ease, LoopType and the tween settings.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        OutQuad,
        InBack,
        OutBack,
        Flash,
        InFlash
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public static class DOTween
    {
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration);
        }

        /// <summary>Tweens only the alpha of a colour; the other channels are read back each frame and kept.</summary>
        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(getter, setter, new Color(0, 0, 0, endValue), duration) { m_AlphaOnly = true };
        }

        public static Sequence Sequence() => new Sequence();
    }

    /// <summary>
    /// A tween runs on the frame loop from its first update after creation: each frame adds Time.deltaTime, sets the
    /// eased value, calls onUpdate, and at the end of its last loop calls onComplete once and is gone.
    /// </summary>
    public abstract class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onUpdate;

        internal object m_Target;
        internal Ease m_Ease = Ease.OutQuad;
        internal int m_Loops = 1;
        internal LoopType m_LoopType = LoopType.Restart;
        internal bool m_Relative;
        internal float m_Duration;
        internal float m_Elapsed;
        internal bool m_Started;
        internal bool m_Active = true;
        internal bool m_CompleteCalled;

        internal Tween()
        {
            TweenRunner.Instance.Add(this);
        }

        internal bool IsInfinite => m_Loops < 0;

        internal float FullDuration => IsInfinite ? float.PositiveInfinity : m_Duration * Mathf.Max(1, m_Loops);

        /// <summary>Stops the tween; with complete, it first jumps to its end and calls onComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (!m_Active) return;
            if (complete)
            {
                if (!m_Started) Startup();
                Goto(IsInfinite ? m_Duration : FullDuration);
                CallComplete();
            }
            m_Active = false;
        }

        internal void CallComplete()
        {
            if (m_CompleteCalled) return;
            m_CompleteCalled = true;
            onComplete?.Invoke();
        }

        /// <summary>Takes the start values (on the first update, as the tween starts playing).</summary>
        internal virtual void Startup() => m_Started = true;

        /// <summary>Puts the tween at a time from its start (0 … FullDuration) and calls onUpdate.</summary>
        internal virtual void Goto(float time)
        {
            var loop = 0;
            var position = 1f;
            if (m_Duration > 0)
            {
                loop = Mathf.FloorToInt(time / m_Duration);
                if (!IsInfinite && loop >= Mathf.Max(1, m_Loops)) loop = Mathf.Max(1, m_Loops) - 1;
                position = Mathf.Clamp01((time - loop * m_Duration) / m_Duration);
            }
            if (m_LoopType == LoopType.Yoyo && loop % 2 == 1) position = 1 - position;
            Apply(Easing.Evaluate(m_Ease, position), m_LoopType == LoopType.Incremental ? loop : 0);
            onUpdate?.Invoke();
        }

        /// <summary>Sets the value for an eased progress; increments is the number of whole changes added (Incremental loops).</summary>
        internal abstract void Apply(float eased, int increments);

        /// <summary>One frame of a tween that runs on its own; true once it is over.</summary>
        internal bool Update(float deltaTime)
        {
            if (!m_Active) return true;
            if (m_Target is UnityEngine.Object o && !o)
            {
                m_Active = false;
                return true;
            }
            if (!m_Started) Startup();
            m_Elapsed += deltaTime;
            var finished = !IsInfinite && m_Elapsed >= FullDuration;
            Goto(finished ? FullDuration : m_Elapsed);
            if (!m_Active) return true;
            if (!finished) return false;
            CallComplete();
            m_Active = false;
            return true;
        }
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>A sequence of tweens and callbacks on one timeline (Append: after the last, Join: with the last appended).</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        private readonly List<Item> m_Items = new List<Item>();
        private float m_LastStart;

        internal Sequence()
        {
            m_Ease = Ease.Linear;
        }

        public Sequence Append(Tween t) => Add(m_Duration, t, true);

        public Sequence Join(Tween t) => Add(m_LastStart, t, false);

        public Sequence AppendInterval(float interval)
        {
            m_LastStart = m_Duration;
            m_Duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            m_LastStart = m_Duration;
            m_Items.Add(new Item { start = m_Duration, callback = callback });
            return this;
        }

        private Sequence Add(float start, Tween t, bool append)
        {
            TweenRunner.Instance.Remove(t);
            if (append) m_LastStart = start;
            m_Items.Add(new Item { start = start, tween = t });
            m_Duration = Mathf.Max(m_Duration, start + t.FullDuration);
            return this;
        }

        internal override void Goto(float time)
        {
            foreach (var item in m_Items.ToArray())
            {
                if (!m_Active) return;
                if (time < item.start || item.done) continue;
                if (item.callback != null)
                {
                    item.done = true;
                    item.callback();
                    continue;
                }
                var t = item.tween;
                if (!t.m_Active)
                {
                    item.done = true;
                    continue;
                }
                if (!t.m_Started) t.Startup();
                var local = Mathf.Min(time - item.start, t.FullDuration);
                t.Goto(local);
                if (local >= t.FullDuration)
                {
                    item.done = true;
                    t.CallComplete();
                    t.m_Active = false;
                }
            }
            onUpdate?.Invoke();
        }

        internal override void Apply(float eased, int increments)
        {
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tween of one value read by a getter and written by a setter.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly DOGetter<T1> m_Getter;
        private readonly DOSetter<T1> m_Setter;
        private T2 m_EndValue;
        private T2 m_StartValue;
        internal bool m_AlphaOnly;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_EndValue = endValue;
            m_Duration = duration;
        }

        internal override void Startup()
        {
            base.Startup();
            m_StartValue = (T2)(object)m_Getter();
            if (m_AlphaOnly)
            {
                var end = (Color)(object)m_StartValue;
                end.a = ((Color)(object)m_EndValue).a;
                m_EndValue = (T2)(object)end;
            }
            if (m_Relative) m_EndValue = Arithmetic.Add(m_StartValue, m_EndValue);
        }

        internal override void Apply(float eased, int increments)
        {
            var change = Arithmetic.Subtract(m_EndValue, m_StartValue);
            var value = Arithmetic.Add(m_StartValue, Arithmetic.Scale(change, increments + eased));
            if (m_AlphaOnly)
            {
                var current = (Color)(object)m_Getter();
                current.a = ((Color)(object)value).a;
                value = (T2)(object)current;
            }
            m_Setter((T1)(object)value);
        }
    }

    /// <summary>The sums the tweens need on the value types they animate (unclamped, so Back eases overshoot).</summary>
    internal static class Arithmetic
    {
        public static T Add<T>(T a, T b)
        {
            switch (a)
            {
                case float x: return (T)(object)(x + (float)(object)b);
                case Vector2 x: return (T)(object)(x + (Vector2)(object)b);
                case Vector3 x: return (T)(object)(x + (Vector3)(object)b);
                case Color x:
                    var y = (Color)(object)b;
                    return (T)(object)new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
                default: throw new NotSupportedException(typeof(T).Name);
            }
        }

        public static T Subtract<T>(T a, T b) => Add(a, Scale(b, -1f));

        public static T Scale<T>(T a, float s)
        {
            switch (a)
            {
                case float x: return (T)(object)(x * s);
                case Vector2 x: return (T)(object)(x * s);
                case Vector3 x: return (T)(object)(x * s);
                case Color x: return (T)(object)(x * s);
                default: throw new NotSupportedException(typeof(T).Name);
            }
        }
    }

    /// <summary>Ease curves: 0 maps to 0 and 1 to 1. Flash and InFlash (flashes with no count given) are drawn as Linear and InQuad.</summary>
    internal static class Easing
    {
        private const float BackOvershoot = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InSine: return 1 - Mathf.Cos(t * Mathf.PI / 2);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2);
                case Ease.OutQuad: return t * (2 - t);
                case Ease.InBack: return t * t * ((BackOvershoot + 1) * t - BackOvershoot);
                case Ease.OutBack:
                    var u = t - 1;
                    return u * u * ((BackOvershoot + 1) * u + BackOvershoot) + 1;
                case Ease.InFlash: return t * t;
                default: return t;
            }
        }
    }

    /// <summary>The hidden MonoBehaviour that advances the tweens each frame (Update, scaled time).</summary>
    internal sealed class TweenRunner : MonoBehaviour
    {
        private static TweenRunner s_Instance;

        [NonSerialized] private readonly List<Tween> m_Tweens = new List<Tween>();

        public static TweenRunner Instance
        {
            get
            {
                if (!s_Instance)
                {
                    var go = new GameObject("DOTween");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<TweenRunner>();
                }
                return s_Instance;
            }
        }

        /// <summary>The runner if one is alive; none is made (a kill has nothing to do without one).</summary>
        public static TweenRunner Existing => s_Instance ? s_Instance : null;

        public void Add(Tween tween) => m_Tweens.Add(tween);

        public void Remove(Tween tween) => m_Tweens.Remove(tween);

        /// <summary>Kills the running tweens whose target is the given object; returns how many.</summary>
        public int Kill(object target, bool complete)
        {
            var count = 0;
            foreach (var tween in m_Tweens.ToArray())
            {
                if (!tween.m_Active || !ReferenceEquals(tween.m_Target, target)) continue;
                tween.Kill(complete);
                count++;
            }
            return count;
        }

        private void Update()
        {
            foreach (var tween in m_Tweens.ToArray())
            {
                bool over;
                try
                {
                    over = tween.Update(Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"DOTween: a tween was killed because it threw: {e.Message}");
                    tween.m_Active = false;
                    over = true;
                }
                if (over) m_Tweens.Remove(tween);
            }
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct ColorOptions
    {
    }
}
