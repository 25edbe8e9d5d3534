/*
 * Decorator that keeps its child going until a shared done flag is set. The child may run only
 * while the flag is false. Any child result other than Success becomes Running, so the decorator
 * completes only on done or on child success.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskCategory("AI")]
    public class UntilDone : Decorator
    {
        public SharedBool done;
        
        public override bool CanExecute() { return !done.Value;  }
        
        public override TaskStatus OverrideStatus()
        {
            if (!done.Value) return TaskStatus.Running;
            return TaskStatus.Success;
        }

        /// <summary>
        /// Failure from the child is reported as Running here, so a failing child does not end the
        /// branch.
        /// </summary>
        public override TaskStatus OverrideStatus(TaskStatus status)
        {
            if (done.Value || status == TaskStatus.Success) return TaskStatus.Success;
            return TaskStatus.Running;
        }

        public override TaskStatus Decorate(TaskStatus status)
        {
            if (done.Value || status == TaskStatus.Success) return TaskStatus.Success;
            return TaskStatus.Running;
        }
    }
}
