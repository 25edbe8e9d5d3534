/*
 * Takes an order from the first room of the configured type and stores it in a shared variable. It
 * fails when that room is missing or has no order to give. SharedOrder is the variable type that
 * carries the order through the tree.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Config;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskCategory("AI")]
    public class GetOrder : Action
    {
        public RoomType roomType;
        public SharedOrder order;

        public override TaskStatus OnUpdate()
        {
            var room = RoomManager.instance.FindOfType(roomType, 0);

            if (room == null)
            {
                // A missing room is logged as an error, unlike the silent failure when the room
                // simply has no order.
                Core.Dbg.Error("GetOrderRoomNotFoundError");
                return TaskStatus.Failure;
            }

            if (room.TryGetOrder(out var findOrder))
            {
                order.Value = findOrder;
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }

    [Serializable]
    public class SharedOrder : SharedVariable<Order>
    {
        /// <summary>
        /// Lets an Order be assigned where a SharedOrder is expected by wrapping it in a new
        /// variable.
        /// </summary>
        public static implicit operator SharedOrder(Order value) { return new SharedOrder { Value = value }; }
    }
}
