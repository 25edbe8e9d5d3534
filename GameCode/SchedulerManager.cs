/*
 * Keeps every registered scheduler and drives them together. StartSchedulers runs init, chain
 * registration and start for the current time id on each scheduler in turn. On destroy, it sets
 * IsDestroying before stopping all schedulers so that starts triggered during teardown are
 * ignored.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace GameCode
{
    public class SchedulerManager : ClassGameSystem<SchedulerManager>
    {
        private List<Scheduler> _schedulers;
        public bool IsDestroying { get; private set; }

        protected override void OnAwake()
        {
            IsDestroying = false;
            // Created in OnAwake, before any Scheduler.Awake can register into it.
            _schedulers = new List<Scheduler>(128);
        }

        public void RegisterScheduler(Scheduler scheduler)
        {
            _schedulers.Union(scheduler);
        }

        public void UnRegisterScheduler(Scheduler scheduler)
        {
            _schedulers.Remove(scheduler);
        }

        public void StartSchedulers()
        {
            foreach (var scheduler in _schedulers)
            {
                scheduler.InitSchedules();
                scheduler.RegisterSchedules();
                scheduler.StartAt(TimeSystem.timeId);
            }
        }

        protected override void OnDestroy()
        {
            // Set before StopAll so that Scheduler.StartSchedule returns early for anything
            // triggered while schedules end.
            IsDestroying = true;
            foreach (var s in _schedulers)
            {
                s.StopAll();
            }
        }
    }



}
