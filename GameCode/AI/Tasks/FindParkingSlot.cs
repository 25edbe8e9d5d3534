/*
 * Looks up the first parking room on start. On update it takes an empty slot, stores the slot's
 * id, and sets the targets of the tasks named ParkStart and ParkIn. Fails when no slot is empty.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Config;
using Core;
using UnityEngine;

namespace GameCode.AI.Tasks
{
    //客人找停车位
    [System.Serializable]
    [TaskCategory("AI/Car")]
    public class FindParkingSlot : Action
    {
        private RoomParking _parking;
        public SharedInt slotIndex;

        public override void OnStart() => _parking = (RoomParking) ClassSingleton<RoomManager>.instance.FindOfType(RoomType.ParkingRoom, 0);

        public override TaskStatus OnUpdate()
        {
            var slot = _parking.FindEmptySlot();
            if (slot is null) return TaskStatus.Failure;
            slotIndex.Value = slot.locateId;
            // These tasks must exist in this tree under exactly these names and must be
            // SimpleMoveTo, or the cast throws.
            SimpleMoveTo st = (SimpleMoveTo) Owner.FindTaskWithName("ParkStart");
            SimpleMoveTo it = (SimpleMoveTo) Owner.FindTaskWithName("ParkIn");
            st.position = (Vector2)slot.enterPoint.position;
            it.position = slot.pos;
            return TaskStatus.Success;
        }
    }
}
