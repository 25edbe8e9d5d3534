/*
 * Abstract engine-side controller that keeps its own chain node and exposes it by reference
 * through Link.
 */
using UnityEngine;

namespace Core
{
    public abstract class EngineActorController : EngineActor, IActorController
    {
        private ActorLinkNode<IActorController> m_Link;

        /// <summary> 控制器依附的Actor </summary>
        public virtual IActorMaster Actor { get; set; }
        public ref ActorLinkNode<IActorController> Link => ref m_Link;
    }
}
