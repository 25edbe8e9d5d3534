/*
 * Bases a schedule on one of a room's time slots: TimeIndex picks the slot whose open and close
 * times bound the schedule, and starting also requires the room to be unlocked.
 */
using GameCode.Data;

namespace GameCode
{
    /// <summary>
    /// 房间运行中的时间节点调度
    /// </summary>
    public abstract class RoomSchedule : Schedule
    {
        //如果是个有多个时间段的房间(如饭店),那么数组对应时间段.最早时间段为0
        public int TimeIndex { get; set; }

        public Room Room { get; set; }

        public override bool CanStart => base.CanStart && Room.Unlocked;
        
        /// <summary>
        /// True when the room config has no slot after this one.
        /// </summary>
        protected bool LastTimeIndex => !Room.Config.HasTime(TimeIndex + 1);

        public override void Init() => base.Init();

        protected override int GetStartTime()
        {
            return Room.Config.GetOpenTime(TimeIndex);
        }

        protected override int GetEndTime()
        {
            return Room.Config.GetCloseTime(TimeIndex);
        }

        /// <summary>
        /// Checks up to three slots, skipping any whose open time is -1; a time counts as working
        /// when it falls in [open time moved back by workShift, close time).
        /// </summary>
        protected bool IsInWorkTime(int timeId)
        {
            var seconds = Tools.ToSeconds(timeId);
            for (int i = 0; i < 3; i++)
            {
                var openTime = Room.Config.GetOpenTime(i);
                if (openTime != -1)
                {
                    var start = Tools.TimeIdAdd(openTime, -Room.Config.workShift);
                    var end = Room.Config.GetCloseTime(i);
                    if (Tools.ToSeconds(start) <= seconds && seconds < Tools.ToSeconds(end))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
