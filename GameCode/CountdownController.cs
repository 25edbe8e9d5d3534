/*
 * Measures elapsed time for an actor and calls OnTimeout once it reaches lifeTime. The timer
 * resets on enter and advances in both OnUpdate and OnFixedUpdate.
 */
using System;
using Core;

namespace GameCode
{
    [Serializable]
    public class CountdownController : ActorController
    {
        public float lifeTime;

        public float Percent => _timer / lifeTime;

        public CountdownController()
        {
        }

        public CountdownController(float time)
        {
            lifeTime = time;
        }

        public void ResetTimer()
        {
            _timer = 0;
        }

        protected virtual void OnTimeout()
        {
            TimeoutEvent?.Invoke();
            // Enabled by default, which drops all listeners after the first timeout so they are
            // not invoked again on later timeouts.
            if (timeOutClearEvent)
            {
                TimeoutEvent = null;
            }
        }

        protected override void OnEnter()
        {
            ResetTimer();
        }

        void Update(float deltaTime)
        {
            // The check comes before the increment, so with lifeTime 1 and steps of 0.4 the timer
            // reads 0.4, 0.8 and 1.2, and the timeout fires on the following update. After that
            // the timer stops growing, so OnTimeout repeats on every update until a reset or
            // removal.
            if (_timer >= lifeTime)
            {
                OnTimeout();
            }
            else
            {
                _timer += deltaTime;
            }
        }

        protected override void OnUpdate(float deltaTime)
        {
            Update(deltaTime);
        }

        protected override void OnFixedUpdate(float deltaTime)
        {
            Update(deltaTime);
        }

        public event Action TimeoutEvent;
        public bool timeOutClearEvent = true;
        float _timer;
    }
}
