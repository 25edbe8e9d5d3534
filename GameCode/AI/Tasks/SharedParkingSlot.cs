/*
 * Shared variable type for ParkingSlot; the implicit conversion wraps a slot in a new variable.
 */
using System;
using BehaviorDesigner.Runtime;

namespace GameCode.AI.Tasks
{
    [Serializable]
    public class SharedParkingSlot : SharedVariable<ParkingSlot>
    {
        public static implicit operator SharedParkingSlot(ParkingSlot value)
        {
            return new SharedParkingSlot { Value = value };
        }
    }
}
