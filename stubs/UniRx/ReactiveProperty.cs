// Stand-in for UniRx's ReactiveProperty<T> and its Int/Float/Double/Bool subclasses.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx
{
    /// <summary>A value that notifies its subscribers: at once with the current value, then on each change.</summary>
    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        [SerializeField] private T value;
        [NonSerialized] private readonly System.Reactive.Subjects.Subject<T> m_Changed = new System.Reactive.Subjects.Subject<T>();
        [NonSerialized] private bool m_Disposed;

        public ReactiveProperty() : this(default(T))
        {
        }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        /// <summary>A set notifies only when the new value differs from the old one (EqualityComparer&lt;T&gt;.Default).</summary>
        public T Value
        {
            get => value;
            set
            {
                // The comparer is fixed to EqualityComparer<T>.Default here, whereas UniRx reads
                // it from a virtual property that a subclass can override.
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T value)
        {
            this.value = value;
            if (!m_Disposed) m_Changed.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (m_Disposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }
            var subscription = m_Changed.Subscribe(observer);
            observer.OnNext(value);
            return subscription;
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            m_Changed.OnCompleted();
            m_Changed.Dispose();
        }
    }

    [Serializable]
    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty()
        {
        }

        public IntReactiveProperty(int initialValue) : base(initialValue)
        {
        }
    }

    [Serializable]
    public class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty()
        {
        }

        public FloatReactiveProperty(float initialValue) : base(initialValue)
        {
        }
    }

    [Serializable]
    public class DoubleReactiveProperty : ReactiveProperty<double>
    {
        public DoubleReactiveProperty()
        {
        }

        public DoubleReactiveProperty(double initialValue) : base(initialValue)
        {
        }
    }

    [Serializable]
    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty()
        {
        }

        public BoolReactiveProperty(bool initialValue) : base(initialValue)
        {
        }
    }
}
