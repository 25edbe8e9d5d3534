/*
 * A marker attribute with no members, for Unity serialized fields.
 */
namespace GameCode
{
    public class PositionHandleAttribute : UnityEngine.PropertyAttribute { }
}
