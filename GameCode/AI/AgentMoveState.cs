/*
 * Moves a Transform along a path's vectorPath one waypoint at a time at speed × scale units per
 * second, and keeps an AgentAnimator facing the walk direction. SetMover must run before
 * OnMoveUpdate: it caches the transform and animator, loads the speed, and starts at waypoint 1,
 * taking point 0 as the start. OnMoveUpdate returns true when movement is finished. With
 * forceEndPosition set, it keeps going to path.originalEndPoint, cutting the path short if that
 * point is nearer than the current waypoint. Position changes only in x and y, through
 * SetPosVector2.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace GameCode.AI
{
    public class AgentMoveState
    {
        /// <summary>
        /// Once true, later updates skip the waypoints and only the end-point move, if enabled,
        /// still runs.
        /// </summary>
        private bool _waypointComplete;
        private int _currWaypointIndex;
        public AgentType agentType;
        public float speed = 2;
        public bool usePresetSpeed = true;
        public float scale = 1f;
        public bool playAnimation = true;
        public bool endIdle = true;
        public bool forceEndPosition = false;
        /// <summary>
        /// A squared distance of 0.0001 means within 0.01 units, which counts as arrived.
        /// </summary>
        private const float MinDistanceSqr = 0.0001f;

        private Transform _transform;
        private AgentAnimator _animator;
        [System.NonSerialized]
        public Pathfinding.ABPath path;

        
        public Direction.Data DirectionData => _animator.directionData;

        //--设置动画控制器
        public void SetMover(GameObject target)
        {
            _transform = target.transform;
            _animator = target.GetComponent<AgentAnimator>();
            // Speed is loaded before the waypoint state is reset. Calling SetMover again restarts
            // from waypoint 1.
            ResetSpeed();
            OnMoveEnter();
        }

        //--重置移动速度
        public void ResetSpeed()
        {
            if (!usePresetSpeed)
            {
                return;
            }

            // Human and Vehicle read different global SharedFloat variables. Other agent types
            // keep whatever speed is set. With usePresetSpeed off, speed is never touched.
            switch (agentType)
            {
                case AgentType.Human:
                    speed = ((SharedFloat)GlobalVariables.Instance.GetVariable("HumanMoveSpeed")).Value;
                    break;
            }

            switch (agentType)
            {
                case AgentType.Vehicle:
                    speed = ((SharedFloat)GlobalVariables.Instance.GetVariable("CarMoveSpeed")).Value;
                    break;
            }
        }

        #region State

        private void OnMoveEnter()
        {
            _currWaypointIndex = 1;
            _waypointComplete = false;
        }

        private bool ForceToEndPosition(float deltaTime)
        {
            var thisPos = _transform.position;
            // The Vector3 difference is cut to Vector2, so a height difference does not count
            // toward arrival.
            Vector2 targetVec = path.originalEndPoint - thisPos;
            var targetDistance = targetVec.sqrMagnitude;
            return ForceToEndPosition(deltaTime, targetVec, targetDistance);
        }

        /// <summary>
        /// 强制移动到终点
        /// 返回是否移动完成
        /// </summary>
        private bool ForceToEndPosition(float deltaTime, Vector2 vector, float sqrMag)
        {
            var thisPos = _transform.position;
            var targetPos = path.originalEndPoint;
            // At or below the 0.01-unit threshold it reports done without snapping to the exact
            // end point.
            if (sqrMag > MinDistanceSqr)
            {
                //--移动到终点
                var mag = Mathf.Sqrt(sqrMag);
                if (mag > 0)
                {
                    // MoveTowards stops at the target, so a large step never overshoots. The walk
                    // direction comes from the vector measured before the move.
                    _transform.SetPosVector2(Vector2.MoveTowards(thisPos, targetPos, speed * scale * deltaTime));
                    PlayWalkAnimation(vector / mag);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 播放动画 
        /// </summary>
        private void PlayWalkAnimation(Vector2 dir)
        {
            // With playAnimation on, Walk is played with normalDir set because the vector is
            // already unit. With it off, only the facing is changed.
            if (playAnimation)
            {
                _animator.Play(AgentAnimType.Walk, dir, true);
            }
            else
            {
                _animator.Play(dir);
            }
        }

        public bool OnMoveUpdate(float deltaTime)
        {
            if (_waypointComplete)
            {
                return !forceEndPosition || ForceToEndPosition(deltaTime);
            }

            var vectorPathCount = path.vectorPath.Count;
            //--路径点为空或者<2,说明路点始终和当前点一致
            if (vectorPathCount <= 1)
            {
                return true;
            }

            var thisPos = _transform.position;
            var targetPos = path.vectorPath[_currWaypointIndex];

            //--大致向量
            var vector = (Vector2)(targetPos - thisPos);
            var sqrMag = vector.sqrMagnitude;

            //--是否强制移动到终点
            Vector2 forceEndVector = default;
            float forceEndMag = 0;
            if (forceEndPosition)
            {
                forceEndVector = path.originalEndPoint - thisPos;
                forceEndMag = forceEndVector.sqrMagnitude;
                // If the final point is nearer than the current waypoint, the rest of the path is
                // dropped and the agent heads straight there. For example, a waypoint 3 units away
                // gives 9, and the end 1 unit away gives 1, so the shortcut is taken.
                if (forceEndMag < sqrMag)
                {
                    _waypointComplete = true;
                    return ForceToEndPosition(deltaTime, forceEndVector, forceEndMag);
                }
            }

            if (sqrMag < MinDistanceSqr)
            {
                //--已经在路点(进行下一路点)
                if (_currWaypointIndex + 1 >= vectorPathCount)
                {
                    _waypointComplete = true;
                    // When forceEndPosition is off the || stops at true, so the default vector is
                    // never used. When it is on, the vector and distance were measured above.
                    return !forceEndPosition || ForceToEndPosition(deltaTime, forceEndVector, forceEndMag);
                }

                //--目标点为最终点,靠近目标点
                _currWaypointIndex++;
                // The index moves on and the update runs again in the same frame, so reaching a
                // waypoint loses no time. The recursion depth is at most the number of waypoints
                // left.
                return OnMoveUpdate(deltaTime);
            }

            if (sqrMag > 0)
            {
                //--移动到目标点
                var step = speed * scale * deltaTime;
                //-- 以下为Vector优化
                var newPos = MoveTowards(thisPos, targetPos, sqrMag, step, out var mag);
                // Only x and y are written; z is kept by SetPosVector2.
                _transform.SetPosVector2(newPos);
                PlayWalkAnimation(vector / mag);
            }

            return false;
        }

        /// <summary>
        /// Takes the squared distance the caller already computed and hands back its root, which
        /// the caller uses to normalize the walk direction. For example, speed 2, scale 1 and
        /// deltaTime 0.02 give a step of 0.04. A target 0.5 away (sqr 0.25 &gt; 0.0016) moves 0.04
        /// along the unit vector. A target 0.03 away (sqr 0.0009 ≤ 0.0016) snaps straight to the
        /// target.
        /// </summary>
        private static Vector2 MoveTowards(Vector2 current, Vector2 target, float sqrMagnitude, float maxDistanceDelta
            , out float magnitude)
        {
            magnitude = Mathf.Sqrt(sqrMagnitude);
            var x = target.x - current.x;
            var y = target.y - current.y;


            if (sqrMagnitude.Equals(0) || (maxDistanceDelta >= 0 && sqrMagnitude <= maxDistanceDelta * maxDistanceDelta))
            {
                return target;
            }

            return new Vector2(current.x + (x / magnitude) * maxDistanceDelta,
                current.y + (y / magnitude) * maxDistanceDelta);
        }

        #endregion


        public void PlayIdle()
        {
            _animator.Play(AgentAnimType.Idle);
        }

        public void OnMoveEndDir(Vector2 dir)
        {
            // With endIdle on but playAnimation off, nothing is played. With endIdle off, only the
            // facing changes, and a zero dir is ignored.
            if (endIdle)
            {
                if (playAnimation)
                {
                    _animator.Play(AgentAnimType.Idle, dir);
                }
            }
            else
            {
                _animator.SetDirection(dir);
            }
        }
    }
}
