// Stand-in for UniRx's Scheduler.MainThread: actions scheduled on it run in the frame loop's next Update.
using System;

namespace UniRx
{
    public static class Scheduler
    {
        public static MainThreadScheduler MainThread { get; } = new MainThreadScheduler();
    }

    public sealed class MainThreadScheduler
    {
        /// <summary>Runs the action on the frame loop (the next Update of the runner); disposing before then cancels it.</summary>
        public IDisposable Schedule(Action action) => FrameLoop.Instance.Post(action);
    }
}
