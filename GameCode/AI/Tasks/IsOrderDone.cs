/*
 * Gates a branch on the shared order: Success when IsCompleted reports true, otherwise Failure,
 * without doing any work.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskCategory("AI")]
    public class IsOrderDone : Conditional
    {
        public SharedOrder order;

        public override TaskStatus OnUpdate()
        {
            if (!order.Value.IsCompleted())
                return TaskStatus.Failure;

            return TaskStatus.Success;
        }
    }
}
