/*
 * Keeps a reusable list of Addressables handles, and prunes finished operations from it each time
 * a new handle is added.
 */
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace GameCode
{
    public class AsyncLoadingHandles
    {
        public readonly List<AsyncOperationHandle> handles;

        public AsyncLoadingHandles() => this.handles = new List<AsyncOperationHandle>(64);

        public void AddHandle(ref AsyncOperationHandle handle)
        {
            this.Clear();
            this.handles.Add(handle);
        }

        public void Clear()
        {
            for (int index = 0; index >= 0 && index < this.handles.Count; ++index)
            {
                if (this.handles[index].IsDone)
                    this.handles.RemoveAt(index--);
            }
        }
    }
}
