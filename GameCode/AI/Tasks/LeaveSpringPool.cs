/*
 * Stands the guest up from the spring pool seat held by the UseSpringPool task in the same tree.
 * It succeeds in every case, including when the guest, the task or the seat is missing.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskCategory("AI/Guest")]
    public class LeaveSpringPool : Action
    {
        public SharedGameObject guest;
        public UseSpringPool useTask;

        public override TaskStatus OnUpdate()
        {
            if (guest.Value == null)
            {
                return TaskStatus.Success;
            }

            if (useTask == null)
            {
                // Looked up from the owning tree only when unset, then kept in the field for later
                // runs.
                useTask = Owner.FindTask<UseSpringPool>();
            }

            if (useTask != null)
            {
                var seat = useTask.Seat;
                seat?.StandUp(guest.Value);
                return TaskStatus.Success;
            }

            return TaskStatus.Success;
        }
    }
}
