/*
 * A countdown that ends its actor when time runs out. On timeout the base event fires first; then,
 * unless customTimeout is set, Kill either unregisters and deactivates the actor's GameObject or
 * destroys the actor through ActorEngine, depending on inactiveWhenDead.
 */
using Core;
using UnityEngine;

namespace GameCode
{
    [System.Serializable]
    public class ActorLifeController : CountdownController
    {
        public bool inactiveWhenDead;

        [SerializeField] public bool customTimeout;

        public ActorLifeController(float time) : base(time)
        {
        }

        protected override void OnTimeout()
        {
            base.OnTimeout();
            if (customTimeout)
            {
                return;
            }

            Kill();
        }

        public void Kill()
        {
            if (inactiveWhenDead)
            {
                ClassSingleton<ActorEngine>.instance.UnRegActorIfNot<IActorMaster>(Actor);
                ((EngineActorMaster)Actor).gameObject.SetActive(false);
            }
            else
            {
                ClassSingleton<ActorEngine>.instance.DestroyActorAuto((EngineActorMaster)Actor);
            }
        }
    }
}
