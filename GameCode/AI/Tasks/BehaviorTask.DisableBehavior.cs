/*
 * Calls DisableBehavior on the behavior tree that owns this task, then reports Success in the same
 * update.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI")]
    public class DisableBehavior : Action
    {
        public override TaskStatus OnUpdate()
        {
            Owner.DisableBehavior();
            return TaskStatus.Success;
        }
    }
}
