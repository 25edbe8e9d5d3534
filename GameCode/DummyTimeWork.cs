/*
 * A placeholder work that is finished at once, reports full progress and is skipped by the task's
 * completion check.
 */
namespace GameCode
{
    public class DummyTimeWork : BaseLoadingWork, ILoadingWork
    {
        public float GetProgress() => 1f;

        public bool IsDone() => true;

        public bool Ignore => true;
    }
}
