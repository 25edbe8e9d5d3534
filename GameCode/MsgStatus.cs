/*
 * Outcome of a message: none yet, success, failure or timeout.
 */
namespace GameCode
{
    public enum MsgStatus
    {
        None,
        Success,
        Fail,
        Timeout
    }
}
