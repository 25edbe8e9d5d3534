/*
 * Accumulates frame times supplied by the caller and reports when a fixed length has elapsed.
 */
using UnityEngine;

namespace Core
{
    [System.Serializable]
    public struct DeltaTimeCd
    {
        /// <summary>
        /// NonSerialized keeps elapsed time out of saved data, so only cd persists.
        /// </summary>
        [System.NonSerialized] public float timer;
        public float cd;

        public float Percent => timer / cd;

        public DeltaTimeCd(float timeLength)
        {
            cd = timeLength;
            timer = 0f;
        }

        /// <param name="trigger">Default reset is zero, if trigger is true, reset timer to cd.</param>
        public void Reset(bool trigger = false)
        {
            timer = trigger ? cd : 0f;
        }

        public bool Update(float deltaTime, bool reset = true)
        {
            // A non-positive cd reports true on every call.
            if (cd <= 0) return true;
            timer += deltaTime;
            if (timer >= cd)
            {
                // Subtracting instead of zeroing keeps the overshoot: with cd 1, a timer of 0.9
                // plus 0.3 leaves 0.2.
                if (reset) timer -= cd;
                return true;
            }

            return false;
        }
    }
}
