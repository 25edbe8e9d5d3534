/*
 * Sets every employee of a dining room to Work while the room is on duty at the given time, and to
 * Rest otherwise.
 */
using System;
using Config;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    public class DiningRoomData : RoomData
    {
        public override void AtTimeState(TimeSpan currTime, TimeSpan passTime)
        {
            ActionType actionType =
                IsInDuty(currTime)
                ? ActionType.Work
                : ActionType.Rest;

            // The status field holds the ActionType as an int.
            foreach (var employee in employees)
                employee.status = (int)actionType;
        }
    }
}
