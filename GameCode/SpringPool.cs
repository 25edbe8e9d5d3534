/*
 * A hot-spring table whose seats also carry a water entry point. StartUse seats a user at a random
 * free seat and passes that seat's water entry position and direction to the user's task
 * variables. It returns false and logs an error when no seat is free.
 */
using System;
using Core;
using GameCode.AI.Tasks;
using UnityEngine;

namespace GameCode
{
    [Serializable]
    public class SpringPoolSeat : Seat
    {
        [Header("入水位置")]
        public PosDir waterIn;
    }

    public class SpringPool : Table<SpringPoolSeat>
    {
        public int index;

        //温泉服务
        public bool StartUse(UseSpringPool user)
        {
            var seat = FindRandomEmptySeat();

            if (seat == null)
            {
                Dbg.ErrorO(this, "没有可用温泉位置");
                return false;
            }

            user.SeatInTable(seat);
            user.waterInPos.Value = seat.waterIn.position;
            user.waterInDir.Value = Direction.ToVector2(seat.waterIn.direction);
            return true;
        }

        public float rate;
    }
}
