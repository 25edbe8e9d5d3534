/*
 * Agent controller that keeps one current room and the BehaviorTree on the same GameObject, and
 * registers with ActorEngine while enabled. EnterRoom first leaves the current room, notifying it,
 * then stores and notifies the new one; passing null only leaves. LeaveRoom acts only when given
 * the current room, so a leave for any other room does nothing.
 */
using BehaviorDesigner.Runtime;
using Core;

namespace GameCode.AI
{
    public class AgentController : StateController
    {
        //--自己的行为树
        [System.NonSerialized]
        public BehaviorTree behaviour;

        private Room _currRoom;

        public void EnterRoom(Room room)
        {
            // Passing _currRoom always matches, so any current room gets OnPeopleLeave. Entering
            // the same room again fires a leave and then an enter.
            LeaveRoom(_currRoom);
            _currRoom = room;
            if (room != null)
            {
                _currRoom.OnPeopleEnter(gameObject);
            }
        }

        public void LeaveRoom(Room room)
        {
            if (_currRoom == null)
            {
                return;
            }

            if (_currRoom != room)
            {
                return;
            }


            _currRoom.OnPeopleLeave(gameObject);
            _currRoom = null;
        }

        public void LeaveCurrRoom()
        {
            LeaveRoom(_currRoom);
        }

        protected override void Awake()
        {
            base.Awake();
            // behaviour is null until Awake runs, so RegisterEvent must come after it.
            behaviour = GetComponent<BehaviorTree>();
        }

        protected void RegisterEvent(System.Action action)
        {
            // Every action is registered under the single event name "action" on this agent's
            // tree.
            behaviour.RegisterEvent("action", action);
        }

        private void OnEnable()
        {
            ClassSingleton<ActorEngine>.instance.AddController(this, true);
        }

        private void OnDisable()
        {
            // While the game is quitting the controller is not removed from ActorEngine.
            if (!Game.IsQuitting)
            {
                ClassSingleton<ActorEngine>.instance.RemoveController(this);
            }
        }
    }
}
