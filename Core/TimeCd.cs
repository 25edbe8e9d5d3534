/*
 * Cooldown window in unscaled seconds that stores its start time offset by one, so a timer of 0
 * means not started. IsInCd is true while less than length has passed since the start, and always
 * true for a negative length.
 */
using UnityEngine;

namespace Core
{
    [System.Serializable]
    public struct TimeCd
    {
        public float length;
        [System.NonSerialized] public float timer;

        public TimeCd(float time)
        {
            timer = 0f;
            length = time;
        }

        public void StartCd()
        {
            StartCd(Time.unscaledTime);
        }

        public void StartCd(float time)
        {
            // Adding 1 keeps a start at time 0 distinct from the unset value 0; IsInCd subtracts
            // it back.
            timer = time + 1;
        }

        public void StartCdLength(float time, float l)
        {
            StartCd(time);
            length = l;
        }

        public void StartCdLen(float l)
        {
            StartCdLength(Time.unscaledTime, l);
        }

        public bool HasLength()
        {
            return length > 0;
        }

        public void Reset()
        {
            // Zero marks the cooldown as not started, so IsInCd is false unless length is
            // negative.
            timer = 0;
        }

        public bool IsInCd()
        {
            return IsInCd(Time.unscaledTime);
        }

        public bool IsInCd(float time)
        {
            // With length 2 started at 10, timer is 11 and the check holds while time is below 12.
            // A timer below 1 means not started, which gives false.
            return length < 0f || (timer >= 1 && time - (timer - 1) < length);
        }

        public static implicit operator bool(TimeCd c) => c.IsInCd();
    }
}
