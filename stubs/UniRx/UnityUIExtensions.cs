// Stand-in for UniRx's UI extensions: Button.OnClickAsObservable on Unity's public UI API.
using System;
using System.Reactive.Disposables;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        /// <summary>Unit on each click of the button; disposing removes the listener.</summary>
        public static IObservable<Unit> OnClickAsObservable(this Button button)
        {
            return System.Reactive.Linq.Observable.Create<Unit>(observer =>
            {
                UnityAction listener = () => observer.OnNext(Unit.Default);
                button.onClick.AddListener(listener);
                return Disposable.Create(() => button.onClick.RemoveListener(listener));
            });
        }
    }
}
