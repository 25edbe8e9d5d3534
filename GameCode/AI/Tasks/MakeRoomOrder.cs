/*
 * Asks the shared room to create an order of the configured type for the guest, passing the group
 * flag, and stores it in the shared order variable. A missing room, guest or order variable is
 * logged and fails the task. A null order from the room also fails the task, but without a log.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    using UnityEngine;
    
    [Serializable, TaskCategory("AI")]
    public class MakeRoomOrder : Action
    {
        public SharedGameObject guest;
        public SharedRoom room;
        public SharedOrder order;
        public OrderType orderType;
        /// <summary>
        /// The implicit conversion from false gives a SharedBool holding false unless the tree sets
        /// it.
        /// </summary>
        public SharedBool group = false;
        
        public override TaskStatus OnUpdate()
        {
            if (room.Value == null)
            {
                Core.Dbg.Error($"{GetType()}:room missing");
                return TaskStatus.Failure;
            }
            
            if (guest.Value == null)
            {
                Core.Dbg.Error($"{GetType()}:guest missing");
                return TaskStatus.Failure;
            }
            
            // This checks the shared variable itself, not its value, which is overwritten just
            // below.
            if (order == null)
            {
                Core.Dbg.Error($"{GetType()}:order missing");
                return TaskStatus.Failure;
            }

            order.Value = room.Value.MakeOrder(guest.Value, orderType, group.Value);
            if (order.Value == null)
                return TaskStatus.Failure;
            
            return TaskStatus.Success;
        }
    }
}
