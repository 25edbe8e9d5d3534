/*
 * Actor contracts: lifecycle and per-phase callbacks, a master owning an id, update flags and
 * controllers, and a controller that links into a chain.
 */
namespace Core
{
    public interface IActor
    {
        void _Enter();
        void _Exit();
        void _Update(float deltaTime);
        void _FixedUpdate(float deltaTime);
        void _LateUpdate(float deltaTime);
    }
    public interface IActorMaster : IActor
    {
        uint ActorId { get; set; }
        ref ActorUpdates Updates { get; }

        void _OnDestroy();
        void AddController(IActorController controller);
        void RemoveController(IActorController controller);
    }
    public interface IActorController : ILinkNode<IActorController>, IActor
    {
        /// <summary> 控制器依附的Actor </summary>
        IActorMaster Actor { get; set; }
    }
}
