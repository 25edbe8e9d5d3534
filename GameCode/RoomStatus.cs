/*
 * Whether a room is open or closed.
 */
namespace GameCode
{
    public enum RoomStatus
    {
        Open,
        Close,
    }
}
