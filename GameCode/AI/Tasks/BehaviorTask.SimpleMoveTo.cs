/*
 * Moves mover in a straight line to position, one step per frame of Time.deltaTime, and fails on
 * timeout. The speed is fixed in Speed mode. In Time mode it is the start distance divided by
 * moveTime: for example, a distance of 4 and a moveTime of 2 give 2 units per second.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI/Move")]
    public class SimpleMoveTo : TimeoutAction
    {
        public SharedGameObject mover;
        public MoveType moveType;
        public SharedFloat moveTime = 1;
        public SharedFloat moveSpeed = 2;
        public SharedVector2 position;
        private float _moveDelta;
        public Vector2 Direction { get; set; }

        public override void OnStart()
        {
            base.OnStart();
            var posVector = (Vector2) mover.Value.transform.position - position.Value;
            var dis = posVector.magnitude;
            Direction = posVector / dis;
            switch (moveType)
            {
                case MoveType.Time:
                    _moveDelta = dis / moveTime.Value;
                    break;
                case MoveType.Speed:
                    _moveDelta = moveSpeed.Value;
                    break;
            }
        }

        /// <summary>
        /// Returns true once the mover has been placed exactly on the target.
        /// </summary>
        protected bool MoveTo(float deltaTime)
        {
            var moveDelta = deltaTime * _moveDelta;
            var currPos = (Vector2) mover.Value.transform.position;
            var pos = position.Value;
            var dx = (pos.x - currPos.x);
            var dy = (pos.y - currPos.y);
            float disSqr = dx * dx + dy * dy;
            // Snaps to the target when the remaining distance is within this frame's step,
            // comparing squares to avoid a square root. Example: 0.3 units remain and the step is
            // 2 × 0.2 = 0.4, so 0.09 ≤ 0.16 and the mover snaps.
            if (disSqr == 0 || moveDelta >= 0 && disSqr <= moveDelta * moveDelta)
            {
                Tools.SetPosVector2(mover.Value.transform, pos);
                return true;
            }

            var dis = Mathf.Sqrt(disSqr);
            // Direction is recomputed toward the target on every step, so a target that moves is
            // still followed.
            Direction = new Vector2(dx, dy) / dis;
            Tools.SetPosVector2(mover.Value.transform, new Vector2(currPos.x + Direction.x * moveDelta, currPos.y + Direction.y * moveDelta));
            return false;
        }

        public override TaskStatus OnUpdate()
        {
            float deltaTime = Time.deltaTime;
            if (TimeoutUpdate(deltaTime))
            {
                return TaskStatus.Failure;
            }

            if (MoveTo(deltaTime)) return TaskStatus.Success;
            return TaskStatus.Running;
        }

        public enum MoveType
        {
            Time,
            Speed
        }
    }
}
