/*
 * A seated table that converts between local and world positions, may be mirrored, and is told
 * when someone takes or leaves a seat.
 */
using UnityEngine;

namespace GameCode
{
    public interface ITable
    {
        bool IsMirror { get; }
        Vector2 WorldPos(Vector2 pos);

        Vector2 LocalPos(Vector2 pos);
        void OnSeatIn(Seat seat);
        void OnSeatOut(Seat seat);
    }
}
