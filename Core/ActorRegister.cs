/*
 * Connects a scene GameObject's actor to ActorEngine. Awake finds the actor and attaches
 * controllers, Start registers it, and enabling and disabling register and unregister it again.
 */
using UnityEngine;

namespace Core
{
    public class ActorRegister : MonoBehaviour
    {
        private IActorMaster _actor;
        /// <summary>
        /// Controllers are collected from this object and its active children.
        /// </summary>
        [SerializeField] private bool scanControllers = true;
        [SerializeField] private bool unregisterOnDisable = true;
        private bool _started;

        private void Awake()
        {
            _actor = GetComponent<IActorMaster>();
            if (_actor == null)
            {
                Dbg.Error("ActorRegister Null Actor Error");
                return;
            }

            if (scanControllers)
            {
                var components = GetComponentsInChildren<IActorController>();
                foreach (var com in components)
                {
                    _actor.AddController(com);
                }
            }
        }

        private void Start()
        {
            ActorEngine.instance.RegisterActor(_actor);
            // Unity calls OnEnable before the first Start, so this flag keeps the first
            // registration in Start.
            _started = true;
        }

        private void OnEnable()
        {
            if (_started && unregisterOnDisable)
                ActorEngine.instance.RegisterActor(_actor);
        }

        private void OnDisable()
        {
            // The actor is registered again in OnEnable when the object is re-enabled after Start.
            if (unregisterOnDisable)
                ActorEngine.instance.UnRegActorIfNot(_actor);
        }
    }
}
