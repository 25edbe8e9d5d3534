/*
 * Holds a behaviour tree branch while a shared bool is true: Running while it is set, Success once
 * it is cleared, and Failure whenever the inherited timeout check reports expiry.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskCategory("AI")]
    public class ContinueIfNot : TimeoutAction
    {
        public SharedBool value;

        public override TaskStatus OnUpdate()
        {
            if (TimeoutUpdate())
                return TaskStatus.Failure;

            if (value.Value)
                return TaskStatus.Running;

            return TaskStatus.Success;
        }
    }
}
