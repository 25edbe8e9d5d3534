// Stand-in for UniRx's Observable factory methods; time-based sources run on the frame loop (scaled game time), never on threads.
using System;
using System.Collections;
using System.Reactive.Disposables;

namespace UniRx
{
    public enum FrameCountType
    {
        Update
    }

    public static class Observable
    {
        /// <summary>One value (0) once dueTime of game time (Time.deltaTime summed from the next frame on) has passed, then completes.</summary>
        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            var due = dueTime.TotalSeconds;
            return System.Reactive.Linq.Observable.Create<long>(observer =>
            {
                var elapsed = 0.0;
                return FrameLoop.Instance.AddTick(deltaTime =>
                {
                    elapsed += deltaTime;
                    if (elapsed < due) return false;
                    observer.OnNext(0L);
                    observer.OnCompleted();
                    return true;
                });
            });
        }

        /// <summary>0, 1, 2 … once each period of game time; never completes.</summary>
        public static IObservable<long> Interval(TimeSpan period)
        {
            var length = period.TotalSeconds;
            return System.Reactive.Linq.Observable.Create<long>(observer =>
            {
                var elapsed = 0.0;
                var count = 0L;
                var stopped = false;
                var tick = FrameLoop.Instance.AddTick(deltaTime =>
                {
                    elapsed += deltaTime;
                    if (length <= 0)
                    {
                        observer.OnNext(count++);
                        return stopped;
                    }
                    while (elapsed >= length && !stopped)
                    {
                        elapsed -= length;
                        observer.OnNext(count++);
                    }
                    return stopped;
                });
                return Disposable.Create(() =>
                {
                    stopped = true;
                    tick.Dispose();
                });
            });
        }

        /// <summary>Unit on the next frame, then completes.</summary>
        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
        {
            return FromCoroutine<Unit>(NextFrameCore);
        }

        private static IEnumerator NextFrameCore(IObserver<Unit> observer)
        {
            yield return null;
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        /// <summary>
        /// Runs the coroutine on the frame loop for each subscriber; Unit when it ends (and at each yield when
        /// publishEveryYield), then completes. Disposing the subscription stops the coroutine.
        /// </summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine, bool publishEveryYield = false)
        {
            return FromCoroutine<Unit>(observer => Wrap(coroutine(), observer, publishEveryYield));
        }

        /// <summary>Runs the coroutine on the frame loop for each subscriber; it reports through the observer. Disposing stops it.</summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
        {
            return System.Reactive.Linq.Observable.Create<T>(observer =>
            {
                var runner = FrameLoop.Instance;
                var routine = runner.StartCoroutine(coroutine(observer));
                return Disposable.Create(() =>
                {
                    if (runner) runner.StopCoroutine(routine);
                });
            });
        }

        private static IEnumerator Wrap(IEnumerator routine, IObserver<Unit> observer, bool publishEveryYield)
        {
            while (true)
            {
                object current;
                try
                {
                    if (!routine.MoveNext()) break;
                    current = routine.Current;
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                    yield break;
                }
                if (publishEveryYield) observer.OnNext(Unit.Default);
                yield return current;
            }
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        /// <summary>Subscribes to each source only after the previous one completed.</summary>
        public static IObservable<T> Concat<T>(params IObservable<T>[] sources)
        {
            return System.Reactive.Linq.Observable.Concat(sources);
        }

        /// <summary>Passes on the values of every source as they come.</summary>
        public static IObservable<T> Merge<T>(params IObservable<T>[] sources)
        {
            return System.Reactive.Linq.Observable.Merge(sources);
        }
    }
}
