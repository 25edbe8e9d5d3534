/*
 * Shape of the guide mask: round or rectangular.
 */
namespace GameCode.UI
{
    public enum GuideMaskShape
    {
        /// <summary>圆形</summary>
        Round,

        /// <summary>矩形</summary>
        Square
    }
}
