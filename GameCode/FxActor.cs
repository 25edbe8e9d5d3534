/*
 * A poolable effect actor with a timed life. On enter it adds its ActorLifeController, on exit it
 * unregisters all controllers, and PoolReset restores the timer, the saved scale and the inactive
 * state before reuse. With useEnable it also registers with and unregisters from ActorEngine as
 * its GameObject is enabled and disabled.
 */
using Core;
using DG.Tweening;
using UnityEngine;

namespace GameCode
{
    public class FxActor : EngineActorMaster
    {
        [SerializeField] bool pool = true;
        [SerializeField] private bool useEnable = false;
        [SerializeField] public ActorLifeController lifeTime;
        [SerializeField] private bool keepScale = true;

        private Vector3 _originLocalScale;

        public override bool Pool => pool;

        private void Awake()
        {
            if (keepScale)
            {
                // Captured once in Awake, so each reset restores the starting scale instead of one
                // changed during use.
                _originLocalScale = transform.localScale;
            }
        }

        private void OnEnable()
        {
            if (useEnable)
            {
                ClassSingleton<ActorEngine>.instance.RegisterActor(this);
            }
        }

        private void OnDisable()
        {
            if (useEnable)
            {
                ClassSingleton<ActorEngine>.instance.UnRegActorIfNot<FxActor>(this);
            }
        }

        protected override void OnEnter()
        {
            AddController(lifeTime);
        }

        protected override void OnExit()
        {
            UnRegisterControllers();
        }

        /// <summary>
        /// Changes only the duration; time already elapsed is kept until ResetTimer runs.
        /// </summary>
        public void SetLifeTime(float time)
        {
            lifeTime.lifeTime = time;
        }

        public override void PoolReset(bool init, int index)
        {
            lifeTime.ResetTimer();

            if (keepScale)
            {
                transform.localScale = _originLocalScale;
            }
            
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        public void UnSpawn()
        {
            // Goes through the controller's Kill, so inactiveWhenDead decides between deactivating
            // and destroying.
            lifeTime.Kill();
        }
    }
}
