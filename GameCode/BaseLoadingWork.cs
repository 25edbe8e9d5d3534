/*
 * Holds the state that loading works share: optional start and complete callbacks, an error flag,
 * and a timeout measured in real time from Start.
 */
using UnityEngine;

namespace GameCode
{
    public class BaseLoadingWork
    {
        /// <summary>
        /// Zero or negative disables the timeout check.
        /// </summary>
        public float timeout = -1f;
        public System.Action start;
        public System.Action complete;
        public bool error;
        protected float startTime;

        public void Start()
        {
            System.Action action = this.start;
            if (action != null)
                action.Invoke();
            // The clock is read after the start callback, so time spent inside that callback does
            // not count toward the timeout or a fixed duration.
            this.startTime = UnityEngine.Time.realtimeSinceStartup;
        }

        public void Complete()
        {
            System.Action action = this.complete;
            if (action == null)
                return;
            action.Invoke();
        }

        /// <summary>
        /// Example: timeout 5, started at 10 s, now 15.5 s gives true.
        /// </summary>
        public bool IsTimeout() => (double) this.timeout > 0.0 &&
                                   (double) UnityEngine.Time.realtimeSinceStartup - (double) this.startTime >
                                   (double) this.timeout;
    }
}
