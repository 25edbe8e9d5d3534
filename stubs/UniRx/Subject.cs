// Stand-in for UniRx's Subject<T>, Unit and CompositeDisposable (the work is done by System.Reactive).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    /// <summary>Forwards what it is given to every current subscriber.</summary>
    public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.Subject<T> m_Subject = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => m_Subject.OnNext(value);

        public void OnError(Exception error) => m_Subject.OnError(error);

        public void OnCompleted() => m_Subject.OnCompleted();

        public IDisposable Subscribe(IObserver<T> observer) => m_Subject.Subscribe(observer);

        public void Dispose() => m_Subject.Dispose();
    }

    /// <summary>The value of a notification that carries no data.</summary>
    public readonly struct Unit
    {
        public static readonly Unit Default = default(Unit);
    }

    /// <summary>A group of disposables disposed together; one added after Dispose is disposed at once.</summary>
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable m_Inner = new System.Reactive.Disposables.CompositeDisposable();

        public int Count => m_Inner.Count;

        public bool IsReadOnly => false;

        public void Add(IDisposable item) => m_Inner.Add(item);

        /// <summary>Disposes and removes the item.</summary>
        public bool Remove(IDisposable item) => m_Inner.Remove(item);

        /// <summary>Disposes and removes every item; the group stays usable.</summary>
        public void Clear() => m_Inner.Clear();

        public bool Contains(IDisposable item) => m_Inner.Contains(item);

        public void CopyTo(IDisposable[] array, int arrayIndex) => m_Inner.CopyTo(array, arrayIndex);

        public void Dispose() => m_Inner.Dispose();

        public IEnumerator<IDisposable> GetEnumerator() => m_Inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
