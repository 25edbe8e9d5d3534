// Stand-in for UniRx's extension methods: Subscribe, DoOnCompleted, AsUnitObservable, and AddTo (to a collection or to a GameObject's lifetime).
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using UnityEngine;

namespace UniRx
{
    public static class ObservableExtensions
    {
        /// <summary>Subscribes with no handlers; an error is thrown to the caller of OnError.</summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source)
        {
            return System.ObservableExtensions.Subscribe(source);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return System.ObservableExtensions.Subscribe(source, onNext);
        }

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted)
        {
            return System.Reactive.Linq.Observable.Do(source, _ => { }, onCompleted);
        }

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source)
        {
            return System.Reactive.Linq.Observable.Select(source, _ => Unit.Default);
        }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        /// <summary>Disposes when the component's GameObject is destroyed (at once if it already is).</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            return disposable.AddTo(component ? component.gameObject : null);
        }

        /// <summary>Disposes when the GameObject is destroyed (at once if it already is).</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (!gameObject)
            {
                disposable.Dispose();
                return disposable;
            }
            var trigger = gameObject.GetComponent<DestroyTrigger>();
            if (!trigger) trigger = gameObject.AddComponent<DestroyTrigger>();
            trigger.Add(disposable);
            return disposable;
        }
    }

    /// <summary>Added to a GameObject by AddTo(GameObject or Component): disposes what it holds when the GameObject is destroyed.</summary>
    internal sealed class DestroyTrigger : MonoBehaviour
    {
        [NonSerialized] private readonly CompositeDisposable m_Disposables = new CompositeDisposable();

        public void Add(IDisposable disposable) => m_Disposables.Add(disposable);

        private void OnDestroy() => m_Disposables.Dispose();
    }
}
