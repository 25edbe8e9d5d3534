/*
 * States of a loading process: idle, loading, failed or paused.
 */
namespace GameCode
{
    public enum LoadingStatus
    {
        Idle,
        Loading,
        Error,
        Pause,
    }
}
