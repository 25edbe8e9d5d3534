/*
 * Defines the worker schedules a room uses across the day and the behaviour-tree wrappers each one
 * starts for an employee. Go-to-work runs from workShift before a slot opens until it opens.
 * Working fills the slot. Back-home covers the gap until the next slot or the end of day, and
 * cleaning splits the service into repeated passes. Hire and fire span the whole working day but
 * take in no employees when they start; they run a behaviour only when called with a given
 * employee, and a finished hire walk hands the employee on to working or, failing that, to going
 * home. Each schedule's IsCollide names the others whose members it drops.
 */
using BehaviorDesigner.Runtime.Tasks;
using Core;
using GameCode.AI;
using GameCode.AI.Tasks;
using GameCode.Data;

namespace GameCode
{
    /// <summary>
    /// 不工作时进入的区域,需要放在workPos里面
    /// </summary>
    public class ScheduleBackHome : WorkerSchedule
    {
        protected override int GetStartTime() => Room.Config.GetCloseTime(TimeIndex);

        protected override int GetEndTime()
        {
            // After the last slot the worker stays home until the end of the day.
            if (LastTimeIndex) return TimeSystem.EndTimeOfDay;
            return Room.Config.GetOpenTime(TimeIndex + 1);
        }

        protected override bool EmployeeFilter(EmployeeData data) => true;

        protected override WorkerScheduleBehaviour CreateBehaviour(EmployeeData data) => new WorkerBackHome("BackHome", Room, data, this);

        /// <summary>
        /// Because ScheduleHire derives from ScheduleGet2Work, this also matches the hire schedule.
        /// </summary>
        protected override bool IsCollide(Schedule other) => other is ScheduleGet2Work;
    }

    public class WorkerBackHome : WorkerScheduleBehaviour
    {

        protected override void OnInit()
        {
            behaviorTree.FindTask<FindWorker>().id.Value = data.id;
            var spawnPoint = Singleton<MapHelper>.instance.RandomWorkerSpawnPoint();
            // Walks to a random position within a randomly chosen worker spawn point.
            behaviorTree.FindTask<MoveTowards>().endPos = spawnPoint.Random().position;
        }

        public WorkerBackHome(string bName, Room room, EmployeeData data, Schedule owner) : base(bName, room, data, owner)
        {
        }
    }


    /// <summary>
    /// 打扫卫生排班
    /// </summary>
    public class ScheduleCleanRoom : ScheduleWorking
    {
        private const int CleanPhase = 3;

        protected override WorkerScheduleBehaviour CreateBehaviour(EmployeeData worker)
        {
            return new WorkerCleanRoom("CleanRoom", Room, worker, this)
            {
                cleanPhase = CleanPhase
            };
        }
    }

    public class WorkerCleanRoom : WorkerScheduleBehaviour
    {
        public int cleanPhase;

        public WorkerCleanRoom(string n, Room r, EmployeeData w, Schedule s) : base(n, r, w, s)
        {
        }

        protected override void OnInit()
        {
            Tools.FindTask<Repeater>(behaviorTree, "CleanPhaser").count = cleanPhase;
            SpawnWorker();

            behaviorTree.FindTask<FindWorkSlot>().locateId = data.locateId;

            var len = room.GetRoomServiceTime();
            // The service time is split evenly across the passes, e.g. a service time of 90 with 3
            // phases gives each CleanAction 30.
            Tools.FindTask<ActionProgress>(behaviorTree, "CleanAction").timeLength = len / cleanPhase;
        }

        protected override void OnDestroy()
        {
            // Only a tree still running has the worker inside the room with an unfinished progress
            // task, so only then are both undone.
            if (IsRunning) //被强制退出的话 要强制离开房间
            {
                var workerGo = behaviorTree.FindTask<Spawn>().target.Value;
                var leaveRoom = behaviorTree.FindTask<EnterRoom>().room.Value;
                if (leaveRoom && workerGo)
                {
                    workerGo.GetComponent<AgentController>().LeaveRoom(leaveRoom);
                }

                behaviorTree.FindTask<ActionProgress>().ForceComplete();
            }
        }
    }

    /// <summary>
    /// 解雇
    /// </summary>
    public class ScheduleFire : ScheduleBackHome
    {
        protected override int GetStartTime() => Tools.TimeIdAdd(Room.Config.GetFirstOpenTime(), -Room.Config.workShift);

        protected override int GetEndTime() => Room.Config.GetLastCloseTime();

        /// <summary>
        /// Uses the slot windows instead of the plain start-end range, so the gaps between slots
        /// count as outside the schedule.
        /// </summary>
        public override bool InSchedule(int timeId) => IsInWorkTime(timeId);

        /// <summary>
        /// Rejects everyone when the schedule starts; firing happens only through RunBehaviour with
        /// a given employee.
        /// </summary>
        protected override bool EmployeeFilter(EmployeeData data) => false;

        protected override bool IsCollide(Schedule other) => other is ScheduleHire;
    }

    /// <summary>
    /// 上班排班
    /// </summary>
    public class ScheduleGet2Work : WorkerSchedule
    {
        protected override int GetStartTime() => Tools.TimeIdAdd(Room.Config.GetOpenTime(TimeIndex), -Room.Config.workShift);

        protected override int GetEndTime() => Room.Config.GetOpenTime(TimeIndex);

        protected override bool EmployeeFilter(EmployeeData data) => true;

        protected override WorkerScheduleBehaviour CreateBehaviour(EmployeeData data) => new WorkerGet2Work("GetToWork", Room, data, this);

        protected override bool IsCollide(Schedule other) => other is ScheduleFire;
    }

    public class WorkerGet2Work : WorkerScheduleBehaviour
    {
        protected override void OnInit()
        {
            SpawnWorker(worker =>
            {
                behaviorTree.FindTask<AnimatorPlay>().animName.Value = worker.controller.CustomWorkAnimName();
            });
            var workSlot = room.FindWorkSlotOfIndex(data.locateId);
            // Without a work slot the worker is still spawned but keeps the tree's default
            // targets.
            if (workSlot == null) return; //没有自己工作位置的员工
            //设定走去的点
            var pos = workSlot.GetPoint;
            behaviorTree.FindTask<MoveTowards>().endPos = pos.position;
            var setPos = behaviorTree.FindTask<SetPosDir>();
            setPos.position = pos.position;
            setPos.direction = Direction.GetData(pos.direction).vector;
        }

        public WorkerGet2Work(string bName, Room room, EmployeeData data, Schedule owner) : base(bName, room, data, owner)
        {
        }
    }

    public class ScheduleHire : ScheduleGet2Work
    {
        /// <summary>
        /// Starts the hire behaviour tree from time 0 rather than from how far the window has
        /// progressed.
        /// </summary>
        protected override float StartTime => 0;


        protected override int GetStartTime() => Tools.TimeIdAdd(Room.Config.GetFirstOpenTime(), -Room.Config.workShift);

        protected override int GetEndTime() => Room.Config.GetLastCloseTime();

        public override bool InSchedule(int timeId) => IsInWorkTime(timeId);

        protected override bool EmployeeFilter(EmployeeData data) => false;

        /// <summary>
        /// 因为雇佣的排班比较特殊,需要在移动结束时进入下一个职员
        /// </summary>
        protected override void OnBehaviourStart(WorkerScheduleBehaviour behaviour)
        {
            // Runs when the tree reaches its OnComplete task; if the working schedule is not
            // active or refuses the employee, the employee is sent home instead.
            behaviour.SubscribeOnComplete(() =>
            {
                var data = behaviour.data;
                if (!RunBehaviour(ScheduleType.Working, data))
                {
                    RunBehaviour(ScheduleType.GetOffWork, behaviour.data);
                }
            });
        }

        /// <summary>
        /// Matches by title, so any schedule with these titles counts, whatever its class.
        /// </summary>
        protected override bool IsCollide(Schedule other) =>
            other.title == ScheduleType.Working ||
            other.title == ScheduleType.GetOffWork ||
            other.title == ScheduleType.Fire;
    }


    public class ScheduleWorking : WorkerSchedule
    {
        protected override bool EmployeeFilter(EmployeeData data)
        {
            // Employees still walking in under the hire schedule are left to it; the hire
            // completion adds them here later.
            var hire = Owner.FindScheduleOfType(ScheduleType.Hire, false);
            if (hire != null)
            {
                if (hire.HasMember(data.id)) return false;
            }

            return true;
        }

        protected override WorkerScheduleBehaviour CreateBehaviour(EmployeeData data) => new WorkerWorking("Working", Room, data, this);

        protected override bool IsCollide(Schedule other)
        {
            // Exact type match, so ScheduleFire must be listed even though it derives from
            // ScheduleBackHome.
            var t = other.GetType();
            return t == typeof(ScheduleBackHome) ||
                   t == typeof(ScheduleFire);
        }
    }

    /// <summary>
    /// 房间工作排班的行为体
    /// </summary>
    public class WorkerWorking : WorkerScheduleBehaviour
    {
        protected override void OnInit()
        {
            SpawnWorker(worker =>
            {
                behaviorTree.FindTask<AnimatorPlay>().animName.Value = worker.controller.CustomWorkAnimName();
            });

            var workSlot = room.FindWorkSlotOfIndex(data.locateId);
            if (workSlot == null) return; //没有自己工作位置的员工

            var pos = workSlot.GetPoint;
            //设定走去的点
            var setPos = behaviorTree.FindTask<SetPosDir>();
            setPos.position = pos.position;
            setPos.direction = Direction.ToVector2(pos.direction);
        }

        public WorkerWorking(string bName, Room room, EmployeeData data, Schedule owner) : base(bName, room, data, owner)
        {
        }
    }
}
