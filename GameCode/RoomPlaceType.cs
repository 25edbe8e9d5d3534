/*
 * Where a place lies in a room: center, entrance or outside.
 */
namespace GameCode
{
    public enum RoomPlaceType
    {
        Center,
        Enter,
        Outer,
    }
}
