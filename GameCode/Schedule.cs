/*
 * Gives each schedule a time window taken from subclasses, a two-state Start/End machine, and
 * hooks that subclasses override. Init must run first to compute the window, then OnTimeRegister
 * adds time events at both ends that ask the owning Scheduler to start or end it. Starting is
 * skipped while the head of its chain is running. A time-triggered end happens only once IsDone
 * holds; otherwise BehaviorEnd ends the schedule when the last behaviour finishes after the window
 * has passed. Entering schedules and behaviours are routed to OnScheduleUpdate so subclasses can
 * react to overlaps.
 */
using Core;

namespace GameCode
{
    /// <summary>
    /// 排班系统的基本类型
    /// 比如:房间排班-排班基类-服务于一个房间的排班逻辑
    /// 比如:主题项目排班-排班基类-服务于一个主题项目的排班逻辑
    /// 比如:保洁工排班 - 服务于酒店内保洁工的排班逻辑
    /// </summary>
    public abstract class Schedule
    {
        public int id;
        public ScheduleType title;

        /// <summary>
        /// 排班开始时间:TimeData.timeId/这个类的HH:mm:ss形式
        /// </summary>
        protected TimeData startTime;

        /// <summary>
        /// 排班结束时间:TimeData.timeId/这个类的HH:mm:ss形式
        /// </summary>
        protected TimeData endTime;

        private SimpleState _state;

        public int chainId; //如果是连接排班的类型，需要知道自己是什么类型的
        public bool manual; //是否经过玩家手动触发而开始的

        /// <summary>
        /// 设置开始和结束时间 触发方式: 时间点Action-> CanStart->
        /// </summary>
        protected abstract int GetStartTime();

        protected abstract int GetEndTime();
        protected abstract bool IsDone { get; }

        public Scheduler Owner { get; set; } //作为排班的管理器统筹

        private enum State
        {
            Start = 1,
            End = 2,
        }

        #region 链式排班

        public bool IsChained => chainId != 0;
        public bool IsRunning => _state.CurrId == (int) State.Start;
        public Schedule HeadSchedule { get; set; }
        public Schedule NextSchedule { get; set; }

        /// <summary>
        /// A chained schedule does not start by time while its head schedule is running.
        /// </summary>
        bool IsControlByChain => HeadSchedule != null && HeadSchedule.IsRunning;

        #endregion

        #region 事件触发管理 自己更新自己

        public virtual void Init()
        {
            _state = this.CreateStateEnums<State>();
            // Both must be set before OnTimeRegister reads their timeId.
            startTime.SetTimeId(GetStartTime());
            endTime.SetTimeId(GetEndTime());
        }

        public void OnTimeRegister()
        {
            ClassSingleton<TimeSystem>.instance.AddTimeEvent(new TimeAction()
            {
                timeId = startTime.timeId,
                target = Owner,
                title = title.ToString(),
                action = OnTimeTriggerStart
            });

            ClassSingleton<TimeSystem>.instance.AddTimeEvent(new TimeAction()
            {
                timeId = endTime.timeId,
                target = Owner,
                title = title.ToString(),
                action = OnTimeTriggerEnd
            });
        }

        private void OnTimeTriggerStart()
        {
            if (CanStart && !IsControlByChain)
            {
                Owner.StartSchedule(this);
            }
        }

        /// <summary>
        /// 需要判断任务结束等待判定
        /// </summary>
        private void OnTimeTriggerEnd()
        {
            // If behaviours are still running at the end time, ending is left to BehaviorEnd.
            if (IsRunning && IsDone)
            {
                Owner.EndSchedule(this);
            }
        }

        /// <summary>
        /// 这个排班是否可以开始 
        /// </summary>
        public virtual bool CanStart => !IsRunning;

        #endregion

        #region 基本信息获取 自己执行的过程中的提供的信息

        public override string ToString()
        {
            return $"{title},开始:{startTime.ToString()},结束:{endTime.ToString()}";
        }

        protected float GetTimeStateNormalized(int seconds)
        {
            var start = startTime.second;
            var end = endTime.second;
            // Maps a time into 0..1 across the window: start 100, end 300, seconds 200 gives 0.5;
            // a zero-length window gives 0.
            if (end == start) return 0;
            if (seconds < start) return 0;
            if (seconds > end) return 1;
            return (float) (seconds - start) / (end - start);
        }

        /// <summary>
        /// 来询问时间是否在排班内(内部会自动ToSeconds)
        /// </summary>
        public virtual bool InSchedule(int timeId)
        {
            var seconds = Tools.ToSeconds(timeId);
            // Half-open window: the start second is inside and the end second is not.
            return startTime.second <= seconds && seconds < endTime.second;
        }

        protected bool InSchedule()
        {
            return InSchedule(TimeSystem.timeId);
        }

        /// <summary>
        /// 如果此排班是针对多角色分配的，可以询问此排班设定是否包含id对应的任务
        /// </summary>
        public virtual bool HasMember(int memberId)
        {
            // Base schedules track no members; WorkerSchedule overrides this with its employee
            // list.
            return false;
        }

        #endregion

        #region 事件|其他自己更新的节点触发 通知其他|触发其他显示的节点

        public void ScheduleStart() => _state.FireState((int) State.Start, new StateParams {restart = true});
        public void ScheduleEnd() => _state.FireState((int) State.End, new StateParams {restart = true});


        public void BehaviorEnd(ScheduleBehaviour behaviour)
        {
            OnBehaviourEnd(behaviour);
            //任务完毕了 && 任务时间过了
            if (IsRunning && IsDone && !InSchedule())
            {
                Owner.EndSchedule(this);
            }
        }

        public void ChainStart(Schedule head)
        {
            OnChainStart(head);
        }

        protected virtual void OnBehaviourEnd(ScheduleBehaviour behaviour)
        {
        }

        protected virtual void OnChainStart(Schedule head)
        {
        }

        protected virtual void OnScheduleUpdate(Schedule other)
        {
        }

        public virtual void OnScheduleEnter(Schedule other) => OnScheduleUpdate(other);
        public virtual void OnBehaviourEnter(ScheduleBehaviour behaviour) => OnScheduleUpdate(behaviour.owner);

        #endregion
    }
}
