/*
 * Timed rental state. rentTime holds the server time in ticks when the rental began, with zero
 * meaning no rental, and Length holds the rental duration in seconds. Rent starts a countdown that
 * calls Return when it finishes. OnLoad restarts that countdown for a rental still running, or
 * returns one that has run out. Both starting and returning push this object to OnChange, which
 * owners watch to undo the rental.
 */
using System;
using UniRx;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    public class RentData
    {
        [ES3Serializable]
        public long rentTime;

        public Subject<RentData> OnChange { get; set; } = new Subject<RentData>();

        public ReactiveSecond Time { get; set; }
        public float Length { get; set; }

        public bool Rentable => rentTime == 0 && !InRent();

        public bool OnLoad()
        {
            if (InRent(out var timeLeft))
            {
                Time = new ReactiveSecond(timeLeft);
                Time.StartCoroutine(Return);
                return false;
            }

            if (NeedReturn())
            {
                Return();
                return true;
            }

            return false;
        }

        public void OnDispose()
        {
            Time?.Destroy();
            OnChange.Dispose();
        }

        public bool NeedReturn()
        {
            return rentTime != 0 && !InRent();
        }

        public void SetMinute(float minute)
        {
            // Example: 5 minutes gives a length of 300 seconds.
            Length = minute * 60;
        }
        
        public bool TryReturn()
        {
            if (NeedReturn())
            {
                Return();
                return true;
            }

            return false;
        }

        public bool InRent()
        {
            return InRent(out _);
        }

        public bool InRent(out float timeLeft)
        {
            timeLeft = 0;
            if (rentTime == 0)
                return false;

            // Example: a 300 s rental started 120 s ago leaves 180 s. From 300 s onward this
            // returns false, and NeedReturn becomes true.
            var expiredUnix = Game.GetServerDateTime() - new DateTime(rentTime);
            var span = (float)expiredUnix.TotalSeconds;

            var length = Length;
            timeLeft = length - span;
            return timeLeft > 0;
        }

        public void Rent()
        {
            rentTime = Game.GetServerTime();
            Time = new ReactiveSecond(Length);
            Time.StartCoroutine(Return);

            OnChange.OnNext(this);
        }

        public void Return()
        {
            rentTime = 0;
            Time?.Destroy();
            Time = null;

            OnChange.OnNext(this);
        }
    }
}
