/*
 * MoveWaitLine puts a guest into a WaitLines queue once and keeps the line in the currWaitLine
 * shared variable. On later updates, if the line changed since the last read, it copies the
 * guest's place position and facing into linePos and lineDir. EnterRoomWaitLine takes the queue
 * from the shared room before the base start. A null line, or one with Id 0, counts as no line.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI")]
    public class EnterRoomWaitLine : MoveWaitLine
    {
        public SharedRoom room;

        public override void OnStart()
        {
            // WaitLines must be set before base.OnStart, because that is where the enqueue
            // happens.
            WaitLines = room.Value.WaitLines;
            base.OnStart();
        }
    }
    
    [System.Serializable]
    [TaskCategory("AI/Move")]
    [TaskDescription("进入和更新队列")]
    public class MoveWaitLine : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedVector2 linePos;
        public SharedVector2 lineDir;
        public SharedGameObject target;
        [Header("同组重叠")] public SharedBool group;
        private GuestController _guest;
        public SharedWaitLine currWaitLine;
        public WaitLines WaitLines { get; set; }
        private float _lastLineTime;

        private bool HasWaitLine
        {
            get
            {
                if (currWaitLine.Value == null) return false;
                if (currWaitLine.Value.Id == 0) return false;
                return true;
            }
        }

        public override void OnStart()
        {
            _guest = target.Value.GetComponent<GuestController>();
            if (WaitLines == null)
            {
                Core.Dbg.Error("排队任务出错,空队列");
                return;
            }

            // A guest that already holds a line is not enqueued again.
            if (HasWaitLine) return;
            var enqueueData = WaitLines.Enqueue(_guest, group.Value);
            // When Enqueue returns null, no line is stored and OnUpdate then fails.
            if (enqueueData != null)
            {
                currWaitLine.Value = enqueueData.point.owner;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (!_guest)
            {
                Core.Dbg.Error($"{GetType()}更新排队失败,目标丢失");
                return TaskStatus.Failure;
            }

            if (!HasWaitLine)
            {
                return TaskStatus.Failure;
            }

            var waitLine = currWaitLine.Value;
            // _lastLineTime starts at 0, so the first change to the line is always read. After
            // that, a read happens only when the line's lastChangeTime moves forward.
            if (_lastLineTime < waitLine.lastChangeTime)
            {
                var user = waitLine.FindMe(_guest);
                // If the guest is not found in the line, linePos and lineDir keep their old
                // values.
                if (user != null)
                {
                    linePos.Value = user.place.position;
                    lineDir.Value = Direction.ToVector2(user.place.direction);
                }

                _lastLineTime = waitLine.lastChangeTime;
                return TaskStatus.Success;
            }

            return TaskStatus.Success;
        }

        public override void OnBehaviorComplete()
        {
            // Clearing the line when the tree completes makes the next run enqueue the guest
            // again.
            currWaitLine.Value = null;
            _lastLineTime = 0;
        }
    }

    [Serializable]
    public class SharedWaitLine : SharedVariable<WaitLine>
    {
        /// <summary>
        /// This conversion lets a WaitLine be assigned wherever a SharedWaitLine is expected.
        /// </summary>
        public static implicit operator SharedWaitLine(WaitLine value) => new SharedWaitLine {Value = value};
    }
    
}
