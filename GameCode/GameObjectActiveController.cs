/*
 * A countdown that hides its GameObject when time runs out and, with removeOnEnd, removes itself
 * from ActorEngine.
 */
using System;
using Core;
using UnityEngine;

namespace GameCode
{
    [Serializable]
    public class GameObjectActiveController : CountdownController
    {
        public GameObject GameObject { get; set; }

        public bool removeOnEnd = true;

        public GameObjectActiveController(float time) : base(time)
        {
        }

        public GameObjectActiveController()
        {
        }

        protected override void OnTimeout()
        {
            base.OnTimeout();
            if (GameObject)
            {
                GameObject.SetActive(false);
            }

            if (removeOnEnd)
            {
                ClassSingleton<ActorEngine>.instance.RemoveController(this);
            }
        }

        /// <summary>
        /// Does nothing when lifeTime is zero or negative. A controller that is already registered
        /// just restarts its timer, extending the time the object stays shown, and setActive only
        /// takes effect on first registration.
        /// </summary>
        public void Start(bool setActive = false)
        {
            if (lifeTime <= 0)
            {
                return;
            }

            if (ClassSingleton<ActorEngine>.instance.IsRegistered(this))
            {
                ResetTimer();
            }
            else
            {
                ClassSingleton<ActorEngine>.instance.AddController(this);
                if (setActive)
                {
                    // GameObject must be assigned before calling with setActive true.
                    GameObject.SetActive(true);
                }
            }
        }
    }
}
