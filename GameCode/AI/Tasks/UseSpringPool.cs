/*
 * Claims a random usable pool in the shared hot spring room for the guest. The room is cast to
 * RoomSpring, and the chosen pool is stored in SpringPool before StartUse is tried. Seat resolves
 * the seat from that pool and the inherited SeatIndex, and LeaveSpringPool relies on it to stand
 * the guest up.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskCategory("AI/Guest")]
    public class UseSpringPool : FindTableSeat
    {
        public SharedRoom room;
        public SharedVector2 waterInPos;
        public SharedVector2 waterInDir;
        public SpringPool SpringPool { get; set; }
        
        public override Seat Seat => SpringPool == null ? null : SpringPool.FindSeatOfIndex(SeatIndex);

        public override TaskStatus OnUpdate()
        {
            if (room.Value == null)
            {
                BehaviorTaskUtility.Error(this, $"温泉房间丢失");
                return TaskStatus.Failure;
            }

            var r = (RoomSpring)room.Value;
            var pool = r.FindRandomUsefulPool();
            if (pool == null)
            {
                BehaviorTaskUtility.Error(this, $"没有可用温泉: {room.Value}");
                return TaskStatus.Failure;
            }

            // Stored even if StartUse then refuses, so Seat keeps looking in this pool afterwards.
            SpringPool = pool;
            if (pool.StartUse(this))
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}
