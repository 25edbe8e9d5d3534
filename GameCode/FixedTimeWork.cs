/*
 * Treats a fixed span of real time after Start as the work's length, with linear progress over it;
 * for example, fixedTime 2 and 0.5 s elapsed give 0.25.
 */
using UnityEngine;

namespace GameCode
{
    public class FixedTimeWork : BaseLoadingWork, ILoadingWork
    {
        public float fixedTime = 1f;

        public float GetProgress() => UnityEngine.Mathf.Clamp01(
            (UnityEngine.Time.realtimeSinceStartup - this.startTime) / this.fixedTime);

        public bool IsDone() =>
            (double) UnityEngine.Time.realtimeSinceStartup - (double) this.startTime >= (double) this.fixedTime;

        public bool Ignore => false;
    }
}
