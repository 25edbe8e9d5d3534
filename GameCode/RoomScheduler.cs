/*
 * Builds the fixed set of schedules for one room. For each configured time slot, up to three, it
 * adds a go-to-work, a working and a get-off-work schedule, then one hire and one fire schedule
 * shared by all slots. Ids encode type and slot, and each working schedule is chained to its
 * slot's go-to-work schedule. InitByRoom must run before hiring or firing, since it creates the
 * schedules those calls use.
 */
using Core;
using GameCode.AI;
using GameCode.AI.Tasks;
using GameCode.Data;
using UnityEngine;

namespace GameCode
{
    public class RoomScheduler : Scheduler
    {
        private Room Room { get; set; }

        private ScheduleHire _hireWork;
        private ScheduleFire _fireWork;

        public void InitByRoom(Room room)
        {
            Room = room;
            SetupRoomSchedules();
        }

        private void ScheduleGet2Work(int index)
        {
            schedules.Add(new ScheduleGet2Work()
            {
                id = 1000 + index,
                title = ScheduleType.GoToWork,
                Room = Room,
                TimeIndex = index,
            });
        }

        private void ScheduleWorking(int index)
        {
            // The room supplies its own working schedule type, so only id, slot, title and chain
            // are set here.
            var worker = Room.GetWorkingSchedule();
            worker.id = 2000 + index;
            worker.TimeIndex = index;
            worker!.title = ScheduleType.Working;
            // For slot 1 this is 1001, the id given to that slot's go-to-work schedule, so working
            // is chained to it.
            worker!.chainId = 1000 + index;
            schedules.Add(worker);
        }

        private void ScheduleGetOffWork(int index)
        {
            schedules.Add(new ScheduleBackHome()
            {
                id = 3000 + index,
                title = ScheduleType.GetOffWork,
                Room = Room,
                TimeIndex = index,
            });
        }

        private void SetupRoomSchedules()
        {
            for (int i = 0; i < 3; i++)
            {
                if (Room.Config.HasTime(i))
                {
                    ScheduleGet2Work(i);
                    ScheduleWorking(i);
                    ScheduleGetOffWork(i);
                }
            }

            AddHireSchedule();
            AddFireSchedule();
        }

        private void AddHireSchedule()
        {
            schedules.Add(_hireWork = new ScheduleHire()
            {
                id = 4000,
                title = ScheduleType.Hire,
                Room = Room,
                manual = false,
            });
        }

        private void AddFireSchedule()
        {
            schedules.Add(_fireWork = new ScheduleFire()
            {
                id = 5000,
                title = ScheduleType.Fire,
                Room = Room,
                manual = false
            });
        }

        public void HireRoomWorker(EmployeeData data)
        {
            // Goes through RunBehaviour, which only starts the hire behaviour while the hire
            // schedule is inside its time window.
            _hireWork.RunBehaviour(data);
        }

        public void FireRoomWorker(Worker worker)
        {
            _fireWork.RunBehaviour(worker.data);
        }
    }
}
