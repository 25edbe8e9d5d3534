/*
 * A countdown that keeps a float remaining time and publishes its whole-second floor through a
 * reactive property, so observers see only second changes. The caller can drive it with Update, or
 * StartCoroutine can tick it once a second and fire the completion subscribers at zero. Pause
 * stops the coroutine, and Destroy disposes everything.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;

namespace GameCode
{
    public class ReactiveSecond
    {
        public float time;
        public readonly IntReactiveProperty second;
        private readonly CompositeDisposable _coroutine;
        private Subject<ReactiveSecond> _onZero;

        private readonly WaitForSeconds _waitOneSecond;
        public ReactiveSecond() : this(0)
        {
            
        }
        
        public ReactiveSecond(float time)
        {
            this.time = time;
            second= new IntReactiveProperty(Mathf.FloorToInt(time));
            _waitOneSecond = new WaitForSeconds(1);
            _coroutine = new CompositeDisposable();
            _onZero = new Subject<ReactiveSecond>();
        }

        public void SetTime(float t)
        {
            time = t;
            second.Value = Mathf.FloorToInt(t);
        }
        /// <summary>
        /// Returns true only when the floored second changes: time 3.2 with delta 0.5 gives 2.7, so
        /// second becomes 2 and the result is true. Time is clamped at zero.
        /// </summary>
        public bool Update(float deltaTime)
        {
            if (time <= 0)
            {
                return false;
            }

            time = Mathf.Max(0, time - deltaTime);
            var newSecond = Mathf.FloorToInt(time);
            if (second.Value != newSecond)
            {
                second.Value = newSecond;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null and never fires completion when the time is already zero. Each call adds
        /// another coroutine, so two calls without Pause between them tick twice per second.
        /// </summary>
        public IDisposable StartCoroutine(Action onComplete = null)
        {
            if (time <= 0)
            {
                return null;
            }

            if (onComplete != null)
            {
                SetOnComplete(onComplete);
            }
            
            return Observable.FromCoroutine(Updating).Subscribe().AddTo(_coroutine);
        }

        /// <summary>
        /// After each wait, a whole second is removed: 2.5 becomes 1.5, then 0.5, then 0, so
        /// completion fires after three real seconds.
        /// </summary>
        private IEnumerator Updating()
        {
            while (time > 0)
            {
                yield return _waitOneSecond;
                Update(1);
            }
            _onZero.OnNext(this);
        }

        /// <summary>
        /// After this, _onZero is null, so SetOnComplete throws NullReferenceException.
        /// </summary>
        public void Destroy()
        {
            second.Dispose();
            _coroutine?.Dispose();
            _onZero?.Dispose();
            _onZero = null;
        }

        public void Pause()
        {
            // Stops the countdown only; completion subscriptions stay on the subject, so a later
            // StartCoroutine resumes it and still fires them.
            _coroutine?.Clear();
        }
        public IDisposable SetOnComplete(Action action)
        {
            return _onZero.Subscribe(reactiveSecond =>
            {
                action();
            });
        }
    }
}
