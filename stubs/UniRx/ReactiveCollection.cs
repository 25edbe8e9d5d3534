// Stand-in for UniRx's ReactiveCollection<T> (a Collection<T> that reports additions and replacements) and its event types.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;

namespace UniRx
{
    /// <summary>
    /// Only additions and indexer sets raise events here, so Remove, RemoveAt and Clear report
    /// nothing; UniRx's ReactiveCollection also reports removals, moves, resets and count changes.
    /// </summary>
    public class ReactiveCollection<T> : Collection<T>, IDisposable
    {
        [NonSerialized] private System.Reactive.Subjects.Subject<CollectionAddEvent<T>> m_Add;
        [NonSerialized] private System.Reactive.Subjects.Subject<CollectionReplaceEvent<T>> m_Replace;

        public ReactiveCollection()
        {
        }

        public ReactiveCollection(IEnumerable<T> collection) : base(new List<T>(collection))
        {
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            // The event carries only the item, whereas UniRx's CollectionAddEvent also gives its
            // index.
            m_Add?.OnNext(new CollectionAddEvent<T>(item));
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            // Only the new item is reported, whereas UniRx's CollectionReplaceEvent also gives the
            // index and the old value.
            m_Replace?.OnNext(new CollectionReplaceEvent<T>(item));
        }

        /// <summary>Reports each later Add/Insert (not the items already there).</summary>
        public IObservable<CollectionAddEvent<T>> ObserveAdd()
        {
            return (m_Add ??= new System.Reactive.Subjects.Subject<CollectionAddEvent<T>>()).AsObservable();
        }

        /// <summary>Reports each later set through the indexer.</summary>
        public IObservable<CollectionReplaceEvent<T>> ObserveReplace()
        {
            return (m_Replace ??= new System.Reactive.Subjects.Subject<CollectionReplaceEvent<T>>()).AsObservable();
        }

        /// <summary>Completes the observers; the items stay.</summary>
        public void Dispose()
        {
            m_Add?.OnCompleted();
            m_Replace?.OnCompleted();
        }
    }

    public readonly struct CollectionAddEvent<T>
    {
        public T Value { get; }

        public CollectionAddEvent(T value)
        {
            Value = value;
        }
    }

    public readonly struct CollectionReplaceEvent<T>
    {
        public T NewValue { get; }

        public CollectionReplaceEvent(T newValue)
        {
            NewValue = newValue;
        }
    }
}
