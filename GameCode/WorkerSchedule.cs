/*
 * Tracks one behaviour-tree run per employee for a room schedule. Employees enter either all at
 * once, filtered by EmployeeFilter, or one by one through RunBehaviour, which also needs the
 * current time inside the window. Each run is created by the subclass, added to the list, started
 * at the window's progress and announced to the Scheduler and the subclass hook. A run leaves the
 * list when its tree ends or when a colliding schedule claims the same employee, and the schedule
 * counts as done once none of its runs is still running. The behaviour class wraps one
 * BehaviorTree component added to the scheduler's game object, set up from an external tree asset
 * plus time and room variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;
using GameCode.AI;
using GameCode.AI.Tasks;
using GameCode.Data;
using UnityEngine;
using Object = UnityEngine.Object;
using SharedVariable = BehaviorDesigner.Runtime.SharedVariable;

namespace GameCode
{
    /// <summary>
    /// 有雇员进入的排班,可以从雇员的角度看待排班相交,重叠等问题
    /// </summary>
    public abstract class WorkerSchedule : RoomSchedule
    {
        /// <summary>
        /// One entry per employee id at most, kept by AddBehaviour's member check.
        /// </summary>
        private List<WorkerScheduleBehaviour> _behaviours;

        protected abstract bool EmployeeFilter(EmployeeData data);
        protected abstract WorkerScheduleBehaviour CreateBehaviour(EmployeeData data);

        /// <summary>
        /// Progress through the window at the current time, used as the tree's Time variable.
        /// </summary>
        protected virtual float StartTime => GetTimeStateNormalized(TimeSystem.seconds);

        public override void Init()
        {
            base.Init();
            // Created here, so no behaviour can be added before Init.
            _behaviours = new List<WorkerScheduleBehaviour>(Room.MaxWorker);
        }


        public override bool HasMember(int memberId)
        {
            foreach (var controller in _behaviours)
            {
                if (controller.data.id == memberId)
                {
                    return true;
                }
            }

            return false;
        }

        public bool RunBehaviour(EmployeeData data)
        {
            return InSchedule() && AddBehaviour(data) != null;
        }

        protected bool RunBehaviour(ScheduleType type, EmployeeData data)
        {
            // Returns false when the scheduler has no schedule of that type.
            var sch = (WorkerSchedule) Owner.FindScheduleOfType(type, true);
            if (sch != null)
            {
                return sch.RunBehaviour(data);
            }

            return false;
        }
        

        /// <summary>
        /// Walks every employee of the room and starts a behaviour for each one EmployeeFilter
        /// accepts.
        /// </summary>
        void OnStartEnter()
        {
            //检查所有职工是否符合
            var count = Room.GetWorkerCount();
            for (int i = 0; i < count; i++)
            {
                var data = Room.GetEmployee(i);
                if (EmployeeFilter(data))
                {
                    AddBehaviour(data);
                }
            }
        }

        void OnEndEnter()
        {
            ClearBehaviours();
        }


        protected override void OnBehaviourEnd(ScheduleBehaviour behaviour)
        {
            RemoveBehaviour((WorkerScheduleBehaviour) behaviour);
        }

        protected override void OnChainStart(Schedule head)
        {
        }

        private void ClearBehaviours()
        {
            // Iterates a copy, then clears the list, so each listed behaviour is destroyed once.
            foreach (var behaviour in _behaviours.ToArray())
            {
                behaviour.Destroy();
            }

            _behaviours.Clear();
        }

        private bool AddController(WorkerScheduleBehaviour controller)
        {
            if (!_behaviours.Contains(controller))
            {
                _behaviours.Add(controller);
                return true;
            }

            Dbg.ErrorT(this, $"AddDuplicatedBehaviour:{controller}");
            return false;
        }

        private void RemoveBehaviour(WorkerScheduleBehaviour controller)
        {
            if (_behaviours.Remove(controller))
            {
                controller.Destroy();
            }
        }

        private WorkerScheduleBehaviour AddBehaviour(EmployeeData data)
        {
            if (!HasMember(data.id))
            {
                var ctrl = CreateBehaviour(data);
                if (ctrl == null) return null;
                if (StartScheduleBehaviour(ctrl))
                {
                    return ctrl;
                }
            }
            else
            {
                Dbg.ErrorT(this, $"AddBehaviourExist:{data.ToString()}");
            }

            return null;
        }

        private bool StartScheduleBehaviour(WorkerScheduleBehaviour controller)
        {
            if (AddController(controller))
            {
                // Start must come before the notifications, because hooks such as
                // SubscribeOnComplete need the behaviour tree that Start creates.
                controller.Start(StartTime);
                Owner.OnBehaviourStart(controller);
                OnBehaviourStart(controller);
                return true;
            }

            return false;
        }

        protected virtual void OnBehaviourStart(WorkerScheduleBehaviour controller)
        {
        }

        protected override void OnScheduleUpdate(Schedule other)
        {
            if (IsCollide(other))
            {
                RemoveOverlap((WorkerSchedule) other);
            }
        }

        protected virtual bool IsCollide(Schedule other)
        {
            return false;
        }

        private void RemoveOverlap(WorkerSchedule other)
        {
            // A copy is iterated because RemoveBehaviour removes from the list being filtered.
            foreach (var controller in _behaviours.Where(c => other.HasMember(c.data.id)).ToArray())
            {
                RemoveBehaviour(controller);
            }
        }

        protected override bool IsDone
        {
            get
            {
                // Starts true, so an empty list counts as done.
                var res = true;
                foreach (var behaviour in _behaviours)
                {
                    res &= !behaviour.IsRunning;
                }

                return res;
            }
        }
    }


    public class WorkerScheduleBehaviour : ScheduleBehaviour
    {
        public EmployeeData data;
        public ExternalBehaviorTree externalBehaviorTree;
        protected BehaviorTree behaviorTree;
        public Room room;
        public bool IsRunning => behaviorTree.ExecutionStatus == TaskStatus.Running;

        public WorkerScheduleBehaviour(string bName, Room room, EmployeeData data, Schedule owner)
        {
            // Loads the tree asset named bName; the BehaviorTree component itself is created later
            // in Start.
            externalBehaviorTree = ClassSingleton<AssetManager>.instance.GetFromTypeGroup<ExternalBehaviorTree>(bName);
            this.room = room;
            this.data = data;
            this.owner = owner;
        }

        #region 侦听与触发

        public void SubscribeOnComplete(System.Action action)
        {
            // Needs a task named OnComplete in the tree, which exists only after Start; otherwise
            // it logs and does nothing.
            var invoke = Tools.FindTask<Invoke>(behaviorTree, "OnComplete");
            if (invoke == null)
            {
                Dbg.ErrorT(this, "SubscribeOnComplete");
                return;
            }

            invoke.action += action;
        }

        #endregion

        #region 行为基础

        private void Init(float atTime)
        {
            behaviorTree = owner.Owner.gameObject.AddComponent<BehaviorTree>();
            // Kept from auto-starting so OnInit can set tasks and variables before EnableBehavior
            // runs.
            behaviorTree.StartWhenEnabled = false;
            behaviorTree.ExternalBehavior = externalBehaviorTree;
            behaviorTree.SetVariable("Time", new SharedFloat {Value = atTime});
            // Only trees that declare a room variable receive it.
            if (behaviorTree.GetVariable("room") != null)
            {
                behaviorTree.SetVariableValue("room", room);
            }
        }

        public void Start(float timePoint)
        {
            Init(timePoint);
            OnInit();
            Start();
        }

        protected virtual void OnInit()
        {
        }

        private void Start()
        {
            // When the tree ends, OnBehaviorEnd reports to the schedule, which removes and
            // destroys this behaviour.
            behaviorTree.OnEndOnce(OnBehaviorEnd);
            behaviorTree.EnableBehavior();
        }


        public void Pause()
        {
            behaviorTree.DisableBehavior(true);
        }

        #endregion

        #region 生产单位

        protected void SpawnWorker(Action<Worker> onSpawn = null)
        {
            var spawn = behaviorTree.FindTask<Spawn>();
            // The Spawn task receives the worker's object once the room provides it; onSpawn then
            // runs with the same worker.
            room.GetOrAddWorker(data, agent =>
            {
                spawn.OnSpawn(agent.controller.gameObject);
                onSpawn?.Invoke(agent);
            });
        }

        #endregion

        #region 行为基础

        private void OnBehaviorEnd(Behavior behavior)
        {
            // Skips the report when the scheduler's Unity object is already destroyed.
            if (owner.Owner)
            {
                owner.BehaviorEnd(this);
            }
        }

        public void Destroy()
        {
            try
            {
                // An exception in a subclass cleanup is logged so the tree component is still
                // destroyed below.
                OnDestroy();
            }
            catch (Exception e)
            {
                Dbg.ErrorT(e, this);
            }
            
            if (behaviorTree)
            {
                Object.Destroy(behaviorTree);
            }
        }

        protected virtual void OnDestroy()
        {
        }

        #endregion
    }
}
