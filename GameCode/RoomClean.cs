/*
 * Cleaning room: gives its workers a cleaning schedule bound to this room, and recomputes the
 * shared dirty-room flag when its status changes.
 */
using Config;

namespace GameCode
{
    public class RoomClean : Room
    {
        public override WorkerSchedule GetWorkingSchedule()
        {
            return new ScheduleCleanRoom { Room = this };
        }

        protected override void OnRoomStatusChange(RoomStatus status, CloseReason reason)
        {
            base.OnRoomStatusChange(status, reason);
            // && binds tighter than ||, so any Open change, or a Close whose reason is CloseTime,
            // triggers the refresh; other close reasons do not.
            if (status == RoomStatus.Open || status == RoomStatus.Close && reason == CloseReason.CloseTime)
            {
                RoomManager.instance.UpdateGuestRoomDirty();
            }
        }
    }
}
