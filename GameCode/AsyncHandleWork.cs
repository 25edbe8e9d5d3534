/*
 * Tracks a set of Addressables operation handles as one loading work. It counts as done once every
 * valid handle has finished, reports the mean completion of the valid handles, and is ignored
 * while it holds no handles. The handles are normally handed in from the work's start callback, so
 * they are only present after Start has run.
 */
using UnityEngine.ResourceManagement.AsyncOperations;

namespace GameCode
{
    public class AsyncHandleWork : BaseLoadingWork, ILoadingWork
    {
        private AsyncOperationHandle[] _handles;

        public bool Ignore
        {
            get =>
                this._handles == null || this._handles.Length == 0;
        }

        public bool IsDone()
        {
            if (this.Ignore)
                return true;
            foreach (AsyncOperationHandle handle in this._handles)
            {
                // Invalid handles (default or already released) are skipped, so they never hold
                // the work back.
                if (handle.IsValid() && !handle.IsDone)
                    return false;
            }

            return true;
        }

        public float GetProgress()
        {
            if (this.Ignore)
                return 1f;
            int validCount = 0;
            float progressSum = 0.0f;
            foreach (AsyncOperationHandle handle in this._handles)
            {
                if (handle.IsValid())
                {
                    ++validCount;
                    progressSum += handle.PercentComplete;
                }
            }

            // Example: valid handles at 0.5 and 1.0 give 0.75; if no handle is valid the work
            // reports full progress.
            return validCount == 0 ? 1f : progressSum / validCount;
        }

        public void InitAsyncOperationHandle(
            params AsyncOperationHandle[] asyncOperationHandles)
        {
            this._handles = asyncOperationHandles;
        }
    }
}
