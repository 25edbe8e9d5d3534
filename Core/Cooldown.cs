/*
 * Tracks a cooldown that fills timer toward length and sets ready once it gets there. Each Update
 * adds speed times either Time.deltaTime or one per call, depending on useDelta. It raises onReady
 * the moment ready becomes true, then stays idle until Reset clears ready. The instance converts
 * to bool as its ready flag.
 */
using UnityEngine;

namespace Core
{
    [System.Serializable]
    public class Cooldown
    {
        public float speed = 1f;
        public float length;
        public bool useDelta = false;

        public event System.Action onReady;

        public bool ready {get; set;}
        public float timer {get; set;}
        /// <summary>
        /// Clamped to 0..1; for example, timer 3 of length 4 gives 0.75.
        /// </summary>
        public float percent => Mathf.Clamp01(timer / length);
        public float left => length - timer;

        public Cooldown() { }

        public Cooldown(bool r)
        {
            ready = r;
        }

        /// <summary>
        /// The onReady delegate is copied as well, so the copy raises the same handlers.
        /// </summary>
        public Cooldown(Cooldown cd)
        {
            ready = cd.ready;
            length = cd.length;
            timer = cd.timer;
            speed = cd.speed;
            useDelta = cd.useDelta;
            onReady = cd.onReady;
        }

        public bool Update()
        {
            if (!ready)
            {
                // Clamped to length: with length 5, timer 4.5 and a step of 1, timer becomes 5 and
                // ready turns true.
                timer = Mathf.Min(length, timer + (useDelta ? Time.deltaTime : 1f) * speed);
                if (timer >= length)
                {
                    ready = true;
                    onReady?.Invoke();
                }
            }
            return ready;
        }

        public bool JustReady()
        {
            // True only on the call where this Update moved the cooldown from not ready to ready.
            return !ready && Update();
        }

        public void AddSpeed(float value)
        {
            speed += value;
        }

        public void SetTimer(float value)
        {
            timer = Mathf.Max(0f, value);
        }

        /// <summary>
        /// Timer Reset to <c>0</c> and ready is <c>false</c>
        /// </summary>
        public void Reset()
        {
            Reset(false);
        }

        /// <summary>
        /// Timer Reset and ready is <c>value</c>
        /// </summary>
        public void Reset(bool value)
        {
            timer = value ? length : 0f;
            ready = value;
        }

        /// <summary>
        /// Timer equals to length
        /// ready not changed
        /// </summary>
        public void Fill()
        {
            // Because ready is untouched, the next Update finds timer at length and, if not yet
            // ready, sets ready and raises onReady then.
            timer = length;
        }

        public static implicit operator bool (Cooldown c)
        {
            return c.ready;
        }
    }
}
