/*
 * UI lifecycle values in the order opening, suspended, closing and destroyed, with gaps between
 * them.
 */
namespace GameCode.UI
{
    public enum UIStatus
    {
        BeginOpen = 10,
        Opened = 12,
        Suspended = 15,
        BeginClose = 20,
        Closed = 22,
        Destroy = 30
    }
}
