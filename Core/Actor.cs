/*
 * Defines a base actor whose update, fixed-update and late-update calls run only while Active is
 * true, plus a master actor that owns a linked chain of controllers and forwards each call to them
 * in chain order. A driver calls the underscore methods. The master's overrides walk the chain
 * from its head node through each controller's Link, so entering, exiting and ticking the master
 * reaches every registered controller. Adding a controller enters it at once, and removing one
 * exits it.
 */
namespace Core
{
    [System.Serializable]
    public class Actor : IActor
    {
        [UnityEngine.SerializeField] bool active = true;//启用处理
        public bool Active {
            get => active;
            // Callbacks fire only on a real change, so setting true while already true calls
            // nothing and OnActive and OnInActive alternate.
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
        /// <summary>
        /// Ticks are skipped while inactive; _Enter and _Exit below are not gated by active.
        /// </summary>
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
    public class ActorMaster : Actor, IActorMaster
    {
        public uint ActorId { get; set; }
        ActorLinkNode<IActorController> m_Head;
        /// <summary>
        /// Only the update flag starts set here; Updates returns this field by reference so callers
        /// can change the flags in place.
        /// </summary>
        ActorUpdates m_Updates = new ActorUpdates { update = true };
        public override void _Enter ()
        {
            // The master enters before its controllers, and _Exit keeps the same order.
            base._Enter ();
            var node = m_Head;
            while (node.hasNext)
            {
                node.nextNode._Enter ();
                node = node.nextNode.Link;
            }
        }
        public override void _Exit ()
        {
            base._Exit ();
            var node = m_Head;
            while (node.hasNext)
            {
                node.nextNode._Exit ();
                node = node.nextNode.Link;
            }
        }
        public void _OnDestroy ()
        {
        }
        public ref ActorUpdates Updates => ref m_Updates;
        public void AddController (IActorController ctrl)
        {
            var next = m_Head;
            // The duplicate check compares references, so adding the same controller twice logs an
            // error and leaves it entered once.
            while (next.hasNext)
            {
                if (next.nextNode == ctrl)
                {
                    Dbg.Error ("AddController Error:Duplicated:" + ctrl.ToString ());
                    return;
                }
                next = next.nextNode.Link;
            }
            // Actor is assigned before _Enter so the controller can reach its master while
            // entering.
            ctrl.Actor = this;
            ctrl._Enter ();
            m_Head.Add (ctrl);
        }
        public void RemoveController (IActorController ctrl)
        {
            // There is no membership check, so removing a controller that was never added still
            // clears its Actor and calls _Exit.
            ctrl.Actor = null;
            ctrl._Exit ();
            m_Head.Remove (ctrl);
        }
        protected override void OnUpdate (float deltaTime)
        {
            var node = m_Head;
            while (node.hasNext)
            {
                node.nextNode._Update (deltaTime);
                node = node.nextNode.Link;
            }
        }
        protected override void OnFixedUpdate (float deltaTime)
        {
            var node = m_Head;
            while (node.hasNext)
            {
                node.nextNode._FixedUpdate (deltaTime);
                node = node.nextNode.Link;
            }
        }
        protected override void OnLateUpdate (float deltaTime)
        {
            var node = m_Head;
            while (node.hasNext)
            {
                node.nextNode._LateUpdate (deltaTime);
                node = node.nextNode.Link;
            }
        }
    }
}
