/*
 * Moves the target object along a path from the Pathfinding library's Seeker to endPos, with an
 * AgentMoveState doing the per-frame movement. OnAwake builds stateMove once and reads the timeout
 * from the global MoveTimeout variable. OnStart binds the target, registers the task with the
 * object's IMovePath, and requests a new path only when endPos differs from the last requested
 * destination. StartPathEarly and SetCalculatedPath supply a path before the task starts and clear
 * startPathOnStart. MoveUpdate waits for the path and a short cooldown, holds the agent idle
 * behind a queued front task, and succeeds when stateMove reports the move finished.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Pathfinding;
using UnityEngine;
using UnityEngine.Rendering;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI/Move")]
    [TaskDescription("人物移动到目标点")]
    public class MoveTowards : TimeoutAction
    {
        private Seeker _seeker;
        [NonSerialized] public SharedVector2 startPos;
        public SharedVector2 endPos;
        public SharedVector2 endDir;
        [NonSerialized] public ABPath path;
        public SharedGameObject target;
        public bool forceSuccess = true;
        public bool playAnimation = true;
        public float scale = 1f;
        public event System.Action MoveEnd;
        public Core.SimpleAction<Path> PathComplete { get; } = new Core.SimpleAction<Path>();
        [UnityEngine.SerializeField] public SharedFloat speed = new SharedFloat {Value = 2};
        public bool usePresetSpeed = true;
        [UnityEngine.SerializeField] public bool endIdle = true;
        [UnityEngine.SerializeField] public bool forceEndPosition;
        [NonSerialized] public AgentMoveState stateMove;
        public AgentType agentType;
        /// <summary>
        /// Holds the last destination a path was requested for. Null means the next OnStart always
        /// counts as a destination change.
        /// </summary>
        private Vector2? _lastPos;
        private bool _destinationChanged;
        private IMovePath _movePath;
        private MoveTowards _frontPath;
        /// <summary>
        /// This is 0.5 squared, so it can be compared with SqrMagnitude without taking a square
        /// root.
        /// </summary>
        private float _waitSqrDist = 0.5f * 0.5f;
        public bool resetOnStart;
        public bool useGameDeltaTime;
        [NonSerialized] public bool isRunning;
        /// <summary>
        /// Built with 0.1. MoveUpdate keeps returning Running until its Update reports true.
        /// </summary>
        private Core.DeltaTimeCd _idleTime = new Core.DeltaTimeCd(0.1f);
        public bool startPathOnStart = true;

        protected virtual AgentType AgentType => agentType;

        public override void OnAwake()
        {
            InitStateMove();
            SetMoveTimeout();
        }

        private void InitStateMove()
        {
            // Built only once. Speed and the flags are copied in at that moment, so later edits to
            // those fields do not reach an existing stateMove.
            if (stateMove == null)
            {
                stateMove = new AgentMoveState
                {
                    speed = speed.Value,
                    endIdle = endIdle,
                    agentType = AgentType,
                    forceEndPosition = forceEndPosition,
                    scale = scale,
                    playAnimation = playAnimation,
                    usePresetSpeed = usePresetSpeed,
                };
            }
        }

        private void SetGameObject()
        {
            // The task's gameObject is replaced by the target on every start. When the target is
            // null, the method logs and returns before the seeker and mover are bound.
            gameObject = target.Value;
            if (gameObject == null)
            {
                this.Error("TargetLost");
                return;
            }

            if (_movePath == null)
            {
                _movePath = gameObject.GetComponent<IMovePath>();
            }

            if (_movePath != null)
            {
                // Registers this task as the object's current move path. OnEnd clears it again.
                _movePath.MovePath = this;
            }

            if (_seeker == null)
            {
                _seeker = gameObject.GetComponent<Seeker>();
                if (_seeker == null)
                {
                    this.Error($"SeekerNotFound: {gameObject}");
                }
            }

            stateMove.SetMover(gameObject);
        }

        private void SetMoveTimeout()
        {
            var sharedTimeout = GlobalVariables.Instance.GetVariable("MoveTimeout");
            if (sharedTimeout == null)
            {
                this.Error("Variable MoveTimeout Not Found");
            }

            // Falls back to 500 when the variable is missing or is not a SharedFloat.
            timeout.Value = (sharedTimeout as SharedFloat)?.Value ?? 500f;
        }

        private void CheckDestinationChange()
        {
            // Example: _lastPos is (3,1) and endPos is (3,1), so the result is false. OnStart then
            // returns early and MoveUpdate succeeds without moving.
            _destinationChanged = _lastPos == null || _lastPos != endPos.Value;
        }

        public override void OnStart()
        {
            base.OnStart();
            SetGameObject();
            isRunning = true;
            _idleTime.Reset();
            // resetOnStart forces a new path request even to the same point.
            if (resetOnStart) _lastPos = null;
            CheckDestinationChange();
            if (!_destinationChanged) return;
            if (startPathOnStart && gameObject != null && _seeker != null)
            {
                StartPath(endPos.Value);
            }
        }

        public Vector2 Position => gameObject.transform.position;

        public bool HasFront()
        {
            return _frontPath != null;
        }

        public void SetFrontPath(MoveTowards mt)
        {
            _frontPath = mt;
        }

        public void StartPath(Vector2 endPoint)
        {
            endPos.Value = endPoint;
            startPos = Position;
            stateMove.path = path = ABPath.Construct(startPos.Value, endPoint);
            // The seeker calls OnPathComplete when it finishes, which forwards the path to
            // PathComplete listeners.
            _seeker.StartPath(path, OnPathComplete);
            _lastPos = endPoint;
        }

        public void StartPathEarly(Vector2 endPoint)
        {
            startPathOnStart = false;
            InitStateMove();
            SetGameObject();
            StartPath(endPoint);
            // Clearing _lastPos after StartPath set it makes the next OnStart see a change.
            // Because startPathOnStart is now false, OnStart does not request again, and
            // MoveUpdate uses the path already requested here.
            _lastPos = null;
        }

        public void SetCalculatedPath(ABPath calculatedPath)
        {
            startPathOnStart = false;
            endPos.Value = (Vector2) calculatedPath.endPoint;
            startPos = Position;
            stateMove.path = path = calculatedPath;
            _lastPos = (Vector2) calculatedPath.endPoint;
            // Listeners are told synchronously, since this path is already calculated.
            OnPathComplete(calculatedPath);
        }

        private void OnPathComplete(Path p)
        {
            PathComplete.Call(p);
        }

        public override TaskStatus OnUpdate()
        {
            // useGameDeltaTime selects the game's TimeSystem clock instead of Unity's frame time.
            return MoveUpdate(useGameDeltaTime ? TimeSystem.deltaTime : Time.deltaTime);
        }

        protected TaskStatus MoveUpdate(float deltaTime)
        {
            if (gameObject == null) return TaskStatus.Success;
            if (!_destinationChanged) return TaskStatus.Success;
            if (path == null)
            {
                this.Error($"空路径:{gameObject},{endPos.Value:f2}");
                if (!forceSuccess) return TaskStatus.Failure;
                return TaskStatus.Success;
            }

            if (path.error)
            {
                this.Error($"路径错误:{gameObject},{endPos.Value:f2}");
                if (!forceSuccess) return TaskStatus.Failure;
                return TaskStatus.Success;
            }

            // The timeout is checked before IsDone, so a path that never finishes still ends the
            // task.
            if (TimeoutUpdate(deltaTime))
            {
                Core.Dbg.ErrorT(this, $"超时,{gameObject},Behaviour:{Owner.BehaviorName}");
                if (!forceSuccess) return TaskStatus.Failure;
                return TaskStatus.Success;
            }

            if (!path.IsDone()) return TaskStatus.Running;
            // After the path is done, movement starts only once the cooldown reports true.
            if (!_idleTime.Update(deltaTime)) return TaskStatus.Running;
            
            // 目标点的前一个移动任务前面有其他对象，不移动
            if (_frontPath != null && _frontPath.isRunning)
            {
                var frontDir = _frontPath.stateMove.DirectionData;
                var self = stateMove.DirectionData;
                // The agent waits only when the front agent faces the same direction type and
                // stands within 0.5 units.
                if (frontDir != null && self != null && frontDir.type == self.type && Vector2.SqrMagnitude(Position - _frontPath.Position) <= _waitSqrDist)
                {
                    stateMove.PlayIdle();
                    // Restarting the cooldown means movement resumes only after it runs through
                    // again once the front agent has cleared.
                    _idleTime.Reset(false);
                    return TaskStatus.Running;
                }
            }

            if (stateMove.OnMoveUpdate(deltaTime))
            {
                // stateMove reports the move finished, so the agent is turned to face endDir
                // before the task succeeds.
                stateMove.OnMoveEndDir(endDir.Value);
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            MoveEnd?.Invoke();
            if (_movePath != null) _movePath.MovePath = null;
            // The front link is dropped on every end, so SetFrontPath must be called again for
            // each run. Clearing isRunning lets tasks queued behind this one stop waiting.
            _frontPath = null;
            isRunning = false;
        }
    }
}
