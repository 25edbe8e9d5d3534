// Stand-in for Behavior Designer's built-in tasks that a tree built in code needs: Sequence, Selector and Repeater.
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
    /// <summary>Runs its children in order until one fails. Succeeds when none fails (a skipped child, Inactive, does not fail it).</summary>
    [Serializable]
    [TaskDescription("Runs its children in order until one fails.")]
    public class Sequence : Composite
    {
        [NonSerialized] private int currentChildIndex;
        [NonSerialized] private TaskStatus executionStatus = TaskStatus.Inactive;

        public override int CurrentChildIndex() => currentChildIndex;

        public override bool CanExecute() => currentChildIndex < children.Count && executionStatus != TaskStatus.Failure;

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            currentChildIndex++;
            executionStatus = childStatus;
        }

        public override TaskStatus OverrideStatus() => TaskStatus.Success;

        public override TaskStatus OverrideStatus(TaskStatus status) => executionStatus == TaskStatus.Failure ? TaskStatus.Failure : TaskStatus.Success;

        public override void OnEnd()
        {
            currentChildIndex = 0;
            executionStatus = TaskStatus.Inactive;
        }
    }

    /// <summary>Runs its children in order until one succeeds. Fails when none succeeds.</summary>
    [Serializable]
    [TaskDescription("Runs its children in order until one succeeds.")]
    public class Selector : Composite
    {
        [NonSerialized] private int currentChildIndex;
        [NonSerialized] private TaskStatus executionStatus = TaskStatus.Inactive;

        public override int CurrentChildIndex() => currentChildIndex;

        public override bool CanExecute() => currentChildIndex < children.Count && executionStatus != TaskStatus.Success;

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            currentChildIndex++;
            executionStatus = childStatus;
        }

        public override TaskStatus OverrideStatus() => TaskStatus.Failure;

        public override TaskStatus OverrideStatus(TaskStatus status) => executionStatus == TaskStatus.Success ? TaskStatus.Success : TaskStatus.Failure;

        public override void OnEnd()
        {
            currentChildIndex = 0;
            executionStatus = TaskStatus.Inactive;
        }
    }

    /// <summary>Runs its child `count` times (at most once per tick) and ends with the last child's status.</summary>
    [Serializable]
    [TaskDescription("Runs its child a number of times.")]
    public class Repeater : Decorator
    {
        public SharedInt count = 1;

        [NonSerialized] private int executionCount;

        public override bool CanExecute() => executionCount < count.Value;

        public override void OnChildExecuted(TaskStatus childStatus) => executionCount++;

        public override void OnEnd() => executionCount = 0;
    }
}
