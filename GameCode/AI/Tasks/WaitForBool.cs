/*
 * Waits for a shared bool to become true: Running while it is false, Success once it is true, and
 * Failure whenever the inherited timeout check reports expiry.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskCategory("AI")]
    public class WaitForBool : TimeoutAction
    {
        public SharedBool done;

        public override TaskStatus OnUpdate()
        {
            if (TimeoutUpdate()) 
                return TaskStatus.Failure;

            if (!done.Value)
                return TaskStatus.Running;

            return TaskStatus.Success;
        }
    }
}
