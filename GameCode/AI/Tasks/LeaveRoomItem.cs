/*
 * Releases what a guest holds in a room. It ends use of the shared item, has every UseRoomItem
 * task in the same tree stand the guest up from its seat, and then tells the room the guest has
 * left its item. Each step is skipped when its target is missing, and every path returns Success.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskDescription("结束使用房间道具")]
    [TaskCategory("AI/Guest")]
    public class LeaveRoomItem : Action
    {
        public SharedRoom room;
        public SharedGameObject guest;
        public SharedRoomItem item;

        public override TaskStatus OnUpdate()
        {
            // With no guest there is nothing to release, so the task succeeds without touching the
            // item or the room.
            if (guest.Value == null)
            {
                return TaskStatus.Success;
            }

            if (item.Value != null)
            {
                item.Value.EndUse(guest.Value);
            }

            foreach (var task in Owner.FindTasks<UseRoomItem>())
            {
                task.LeaveSeat(guest.Value);
            }
            
            if (room.Value != null)
            {
                room.Value.LeaveItem(guest.Value);
            }
            
            return TaskStatus.Success;
        }
    }
}
