/*
 * Pairs a seat index with the GameObject using that seat.
 */
using UnityEngine;

namespace GameCode
{
    /// <summary>
    /// 座位状态参数
    /// </summary>
    public struct SeatState
    {
        public int seatIndex;
        public GameObject seatUser;
    }
}
