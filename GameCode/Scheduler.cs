/*
 * Holds a list of schedules for one component and drives their life cycle. Awake registers the
 * component with SchedulerManager, which later calls InitSchedules, RegisterSchedules and StartAt
 * in that order. Chained schedules are linked to a head found by chainId. When EndSchedule ends a
 * head, its linked next schedule is started. Starting a schedule, or a behaviour, notifies every
 * other running schedule in the same list.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace GameCode
{
    public class Scheduler : MonoBehaviour
    {
        protected List<Schedule> schedules;

        protected virtual void Awake()
        {
            // Subclasses fill this list; it must exist before registration because
            // SchedulerManager iterates it later.
            schedules = new List<Schedule>(8);
            ClassSingleton<SchedulerManager>.instance.RegisterScheduler(this);
        }

        public void InitSchedules()
        {
            foreach (var s in schedules)
            {
                // Owner is set before Init so that Init can reach this scheduler.
                s.Owner = this;
                s.Init();
            }
        }

        public void RegisterSchedules()
        {
            foreach (var schedule in schedules)
            {
                // Manual schedules are neither chained nor time-registered here, so they are
                // started only through explicit calls.
                if (schedule.manual) continue;
                if (schedule.IsChained)
                    ChainSchedule(schedule);
                else
                    schedule.OnTimeRegister();
            }
        }

        public void StartAt(int timeId)
        {
            foreach (var schedule in schedules)
            {
                if (schedule.InSchedule(timeId))
                    StartSchedule(schedule);
            }
        }

        public Schedule FindScheduleOfType(ScheduleType type, bool inSchedule = true)
        {
            foreach (var schedule in schedules)
            {
                if (schedule.title == type)
                {
                    if (!inSchedule) return schedule;
                    // With inSchedule true, only a schedule of this type that covers the current
                    // TimeSystem.timeId is returned; the first such match wins.
                    if (InSchedule(schedule))
                        return schedule;
                }
            }

            return null;
        }

        public void StartSchedule(Schedule schedule)
        {
            try
            {
                // Returns during manager teardown so schedules ended by StopAll cannot restart
                // others.
                if (ClassSingleton<SchedulerManager>.instance.IsDestroying)
                    return;
                if (schedule == null)
                    return;
                if (schedule.CanStart)
                {
                    schedule.ScheduleStart();
                    // Other running schedules are told only after this one has started; when
                    // CanStart is false neither happens.
                    EnterOtherSchedules(schedule);
                }
            }
            catch (Exception e)
            {
                // Any exception from starting or notifying is logged with this component and does
                // not propagate.
                e.Error(this);
            }
        }

        private void EnterOtherSchedules(Schedule schedule)
        {
            foreach (var s in schedules)
            {
                if (schedule == s) continue;
                if (s.IsRunning)
                    s.OnScheduleEnter(schedule);
            }
        }

        private void ChainSchedule(Schedule start)
        {
            var head = FindScheduleById(start.chainId);
            if (head == null)
            {
                this.ErrorO($"计划链丢失: {start.chainId}");
                return;
            }

            // A head keeps one NextSchedule, so a later schedule with the same chainId replaces
            // the earlier link.
            head.NextSchedule = start;
            start.HeadSchedule = head;
        }

        private void OnScheduleEnd(Schedule schedule)
        {
            if (schedule.NextSchedule != null)
            {
                // ChainStart receives the schedule that just ended before the next one goes
                // through the normal StartSchedule checks.
                schedule.NextSchedule.ChainStart(schedule);
                StartSchedule(schedule.NextSchedule);
            }
        }

        public void EndSchedule(Schedule schedule)
        {
            schedule.ScheduleEnd();
            OnScheduleEnd(schedule);
        }

        private bool InSchedule(Schedule schedule)
        {
            return schedule.InSchedule(TimeSystem.timeId);
        }

        private Schedule FirstScheduleInTime(int timeId)
        {
            for (int i = 0; i < schedules.Count; i++)
            {
                var find = schedules[i];
                if (find.InSchedule(timeId))
                    return find;
            }

            return null;
        }

        private Schedule FindScheduleById(int id)
        {
            foreach (var s in schedules)
            {
                if (s.id == id)
                    return s;
            }

            return null;
        }

        protected T FindScheduleByType<T>()
            where T : Schedule
        {
            foreach (var s in schedules)
            {
                // Exact type match: a subclass of T is not returned.
                if (s.GetType() == typeof(T))
                    return (T)s;
            }

            return null;
        }

        public void StopAll()
        {
            foreach (var o in schedules)
            {
                // Calls ScheduleEnd directly instead of EndSchedule, so no chained next schedule
                // is started.
                o.ScheduleEnd();
            }
        }

        public void OnBehaviourStart(ScheduleBehaviour behaviour)
        {
            foreach (var s in schedules)
            {
                // The schedule that owns the behaviour is not notified of its own behaviour.
                if (s == behaviour.owner) continue;
                if (s.IsRunning)
                    s.OnBehaviourEnter(behaviour);
            }
        }
    }
}
