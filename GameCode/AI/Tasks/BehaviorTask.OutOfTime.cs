/*
 * A composite that runs its children one after another, but only while a time value read at start
 * lies within closeTime. The time comes from the owner's Time variable, or from currentTime when
 * that variable is missing. Example: with closeTime 0.3 and time 0.5, no child runs.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.ObjectDrawers;
using BehaviorDesigner.Runtime.Tasks;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI")]
    public class OutOfTime : Composite
    {
        [FloatSlider(0, 1)] public float closeTime = 1;
        public SharedFloat currentTime;
        private int _currentChildIndex = 0;
        private TaskStatus _executionStatus = TaskStatus.Running;
        private bool _inTime;

        public bool ForceAtStart(float time)
        {
            // This is true only when both values are zero or below.
            return closeTime <= 0 && time <= 0;
        }

        public bool IsInTime(float time)
        {
            if (ForceAtStart(time)) return true;
            return time <= closeTime;
        }

        public override void OnStart()
        {
            var time = (Owner.GetVariable("Time") as SharedFloat)?.Value ?? currentTime.Value;
            _inTime = IsInTime(time);
            _executionStatus = TaskStatus.Running;
        }

        public override int CurrentChildIndex()
        {
            return _currentChildIndex;
        }

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            // The index moves on whatever status the child returned, so a failing child does not
            // stop the later ones.
            _currentChildIndex++;
        }

        public override void OnConditionalAbort(int childIndex)
        {
            _currentChildIndex = childIndex;
            // Marking the composite Inactive makes CanExecute refuse further children until
            // OnStart runs again.
            _executionStatus = TaskStatus.Inactive;
        }

        public override void OnEnd()
        {
            _executionStatus = TaskStatus.Inactive;
            _currentChildIndex = 0;
        }

        public override bool CanExecute()
        {
            if (_executionStatus == TaskStatus.Inactive)
            {
                return false;
            }

            if (_currentChildIndex >= children.Count)
            {
                return false;
            }

            // Execution stops after an abort or end, after the last child, or when the time was
            // out of range at start.
            return _inTime;
        }
    }
}
