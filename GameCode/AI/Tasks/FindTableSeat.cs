/*
 * Abstract base for tasks that claim a seat. Each subclass says which Seat is current. SeatInTable
 * copies that seat's entry and use poses into shared variables, records its index and reserves it
 * for the guest. LeaveSeat stands the guest up from it later.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
  
    [Serializable]
    public abstract class FindTableSeat : Action
    {
        public SharedGameObject guest;
        public SharedVector2 enterPos;
        public SharedVector2 enterDir;
        public SharedVector2 seatPos;
        public SharedVector2 seatDir;

        protected FindTableSeat() { }

        public abstract Seat Seat { get; }

        public int SeatIndex { get; set; }

        public void SeatInTable(Seat seat)
        {
            enterPos.Value = seat.EnterPos;
            // enterDir is optional; when no shared variable is bound, the entry direction is
            // simply not written.
            if (enterDir != null)
            {
                enterDir.Value = seat.EnterDir;
            }

            seatPos.Value = seat.UsePos;
            seatDir.Value = seat.UseDir;
            // Subclasses resolve Seat from this index, so it has to be recorded before Seat is
            // read.
            SeatIndex = seat.index;

            seat.PreSitDown(guest.Value);
        }

        public bool LeaveSeat(GameObject target)
        {
            // Returns false when there is no current seat to stand up from.
            if (Seat == null)
                return false;

            return Seat.StandUp(target);
        }

        public virtual void OnPoseEnd(GameObject target)
        {
        }
    }
}
