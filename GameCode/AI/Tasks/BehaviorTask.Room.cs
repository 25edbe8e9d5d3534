/*
 * IsRoomOpen succeeds only when the shared room exists and its Status is Open. A missing room is
 * logged and counts as Failure. IsRoomOpenWithType first replaces room with the RoomManager lookup
 * for roomType.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Config;
using Core;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI")]
    public class IsRoomOpenWithType : IsRoomOpen
    {
        public RoomType roomType;

        public override void OnStart()
        {
            // The lookup runs on every start, so the check always uses the room currently found
            // for the type.
            room = ClassSingleton<RoomManager>.instance.FindOfType(roomType);
        }
    }
    
    [System.Serializable]
    [TaskCategory("AI")]
    public class IsRoomOpen : Conditional
    {
        public SharedRoom room;

        public override TaskStatus OnUpdate()
        {
            if (room.Value == null)
            {
                Dbg.Error($"{GetType()}:房间丢失");
                return TaskStatus.Failure;
            }

            if (room.Value.Status != RoomStatus.Open)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
