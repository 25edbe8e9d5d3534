/*
 * Provides a MonoBehaviour counterpart of the plain actor with the same active gating and
 * lifecycle hooks, a flag set saying which update passes an actor wants, and a master component
 * that gathers controllers from its own hierarchy. The master keeps its controllers in a linked
 * chain, enters each one when it is added, and forwards enter, exit and the three ticks to them in
 * chain order. It also exposes a prefab id, its game object and a reset hook through the pool
 * interfaces, and reports through Pool that it is not pooled unless a subclass overrides that.
 */
namespace Core
{
    public class EngineActor : UnityEngine.MonoBehaviour, IActor
    {
        /// <summary>
        /// Protected here, unlike in the plain actor, so subclasses can read or set it directly
        /// without firing OnActive or OnInActive.
        /// </summary>
        [UnityEngine.SerializeField] protected bool active = true;//启用处理
        public bool Active {
            get => active;
            set
            {
                if (active != value)
                {
                    active = value;
                    if (active)
                        OnActive ();
                    else
                        OnInActive ();
                }
            }
        }
        public void _Update (float deltaTime)
        {
            if (active)
                OnUpdate (deltaTime);
        }
        public void _FixedUpdate (float deltaTime)
        {
            if (active)
                OnFixedUpdate (deltaTime);
        }
        public void _LateUpdate (float deltaTime)
        {
            if (active)
                OnLateUpdate (deltaTime);
        }
        public virtual void _Enter ()
        {
            OnEnter ();
        }
        public virtual void _Exit ()
        {
            OnExit ();
        }
        protected virtual void OnEnter ()
        {
        }
        protected virtual void OnExit ()
        {
        }
        protected virtual void OnUpdate (float deltaTime)
        {
        }
        protected virtual void OnFixedUpdate (float deltaTime)
        {
        }
        protected virtual void OnLateUpdate (float deltaTime)
        {
        }
        protected virtual void OnActive ()
        {
        }
        protected virtual void OnInActive ()
        {
        }
    }
    [System.Serializable]
    public struct ActorUpdates
    {
        public bool update;
        public bool lateUpdate;
        public bool fixedUpdate;
        /// <summary>
        /// True when at least one of the three flags is set; Count returns a value from 0 to 3.
        /// </summary>
        public bool Any ()
        {
            return Count () > 0;
        }
        public int Count ()
        {
            var c = 0;
            if (update) c++;
            if (lateUpdate) c++;
            if (fixedUpdate) c++;
            return c;
        }
    }
    public class EngineActorMaster : EngineActor, IActorMaster, IPoolPrefab, IPoolGameObject, IPoolReset
    {
        /// <summary>
        /// Defaults to update and fixed update on and late update off; because the field is
        /// serialized, a value saved in the inspector replaces these defaults.
        /// </summary>
        [UnityEngine.SerializeField] ActorUpdates updates = new ActorUpdates { update = true, fixedUpdate = true, lateUpdate = false };
        public virtual bool Pool => false;
        public int PrefabId { get; set; }
        /// <summary>
        /// Explicit implementation, so the pool interface returns this component's own GameObject.
        /// </summary>
        UnityEngine.GameObject IPoolGameObject.gameObject => base.gameObject;
        public uint ActorId { get; set; }

        public ref ActorUpdates Updates => ref updates;
#region Controllers
        ActorLinkNode<IActorController> _headCtrl;
        public virtual void PoolReset (bool init, int index)
        {
        }
        public override void _Enter ()
        {
            base._Enter ();
            var node = _headCtrl;
            while (node.hasNext)
            {
                node.nextNode._Enter ();
                node = node.nextNode.Link;
            }
        }
        public override void _Exit ()
        {
            base._Exit ();
            var node = _headCtrl;
            while (node.hasNext)
            {
                node.nextNode._Exit ();
                node = node.nextNode.Link;
            }
        }
        public void _OnDestroy ()
        {
        }
        public void AddController (IActorController ctrl)
        {
            // Uses the same reference check as the plain master: a second add of one controller
            // logs an error and returns before _Enter.
            var next = _headCtrl;
            while (next.hasNext)
            {
                if (next.nextNode == ctrl)
                {
                    Dbg.Error ("AddController Error:Duplicated:" + ctrl.ToString ());
                    return;
                }
                next = next.nextNode.Link;
            }
            ctrl.Actor = this;
            ctrl._Enter ();
            _headCtrl.Add (ctrl);
        }
        public T GetController<T> () where T : IActorController
        {
            var node = _headCtrl;
            while (node.hasNext)
            {
                // Matches the exact runtime type only, so asking for a base type or an interface
                // finds nothing; the first match in chain order wins, and default(T) is returned
                // when none matches.
                if (node.nextNode.GetType () == typeof (T))
                    return (T) (object) node.nextNode;
                node = node.nextNode.Link;
            }
            return default (T);
        }
        public void RemoveController (IActorController ctrl)
        {
            ctrl.Actor = null;
            ctrl._Exit ();
            _headCtrl.Remove (ctrl);
        }
        public void RegisterControllers ()
        {
            // Unity's GetComponentsInChildren includes this GameObject itself and by default skips
            // inactive children; each controller found goes through AddController, so any already
            // registered are reported as duplicates.
            var ctrls = GetComponentsInChildren<IActorController> ();
            foreach (var i in ctrls)
            {
                AddController (i);
            }
        }
        public void UnRegisterControllers ()
        {
            // Only empties the chain: the removed controllers get no _Exit call and keep their
            // Actor reference.
            _headCtrl.Clear ();
        }
        protected override void OnUpdate (float deltaTime)
        {
            var node = _headCtrl;
            while (node.hasNext)
            {
                node.nextNode._Update (deltaTime);
                node = node.nextNode.Link;
            }
        }
        protected override void OnFixedUpdate (float deltaTime)
        {
            var node = _headCtrl;
            while (node.hasNext)
            {
                node.nextNode._FixedUpdate (deltaTime);
                node = node.nextNode.Link;
            }
        }
        protected override void OnLateUpdate (float deltaTime)
        {
            var node = _headCtrl;
            while (node.hasNext)
            {
                node.nextNode._LateUpdate (deltaTime);
                node = node.nextNode.Link;
            }
        }
#endregion
    }
}
