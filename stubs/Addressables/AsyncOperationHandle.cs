// Stand-in for Unity's UnityEngine.ResourceManagement.AsyncOperations: operation handles and their status.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>
    /// The operation behind the handles: done once, on the next frame or at once on WaitForCompletion.
    /// A release bumps the version, which makes every handle to it invalid.
    /// </summary>
    internal sealed class Operation
    {
        internal object m_Result;
        internal AsyncOperationStatus m_Status;
        internal Exception m_Exception;
        internal bool m_IsDone;
        internal int m_Version;
        /// <summary>Handles that still hold the operation: one at the start, one more per Acquire.</summary>
        internal int m_RefCount = 1;
        private Func<object> m_Work;
        private Action m_Wait;
        private List<(Delegate key, Action<Operation> call)> m_Callbacks = new List<(Delegate, Action<Operation>)>();

        /// <summary>Called once when a handle to this operation is released.</summary>
        internal Action m_OnRelease;

        /// <summary>Release once done, after the Completed handlers ran.</summary>
        internal bool m_AutoRelease;

        /// <summary>An operation whose work runs on the next frame, or earlier on WaitForCompletion.</summary>
        internal static Operation Scheduled(Func<object> work)
        {
            var op = new Operation { m_Work = work };
            Player.NextFrame(op.Execute);
            return op;
        }

        /// <summary>An operation that another one completes; wait is how WaitForCompletion forces it.</summary>
        internal static Operation Pending(Action wait) => new Operation { m_Wait = wait };

        internal static Operation Completed(object result, Exception exception)
        {
            var op = new Operation();
            op.Complete(result, exception);
            return op;
        }

        private void Execute()
        {
            if (m_IsDone || m_Work == null) return;
            var work = m_Work;
            m_Work = null;
            object result;
            try
            {
                result = work();
            }
            catch (Exception e)
            {
                Complete(null, e);
                return;
            }
            Complete(result, null);
        }

        internal void WaitForCompletion()
        {
            if (m_IsDone) return;
            if (m_Work != null) Execute();
            else m_Wait?.Invoke();
        }

        /// <summary>Sets the outcome and runs the Completed handlers; a failure is logged as Unity logs it.</summary>
        internal void Complete(object result, Exception exception, bool log = true)
        {
            if (m_IsDone) return;
            m_Result = exception == null ? result : null;
            m_Exception = exception;
            m_Status = exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            m_IsDone = true;
            if (exception != null && log) Debug.LogException(exception);
            var callbacks = m_Callbacks;
            m_Callbacks = null;
            foreach (var (_, call) in callbacks) Invoke(call);
            if (m_AutoRelease) Release();
        }

        private void Invoke(Action<Operation> call)
        {
            try
            {
                call(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Runs the callback on completion; at once when the operation is already done.</summary>
        internal void OnCompleted(Delegate key, Action<Operation> call)
        {
            if (m_IsDone) Invoke(call);
            else m_Callbacks.Add((key, call));
        }

        internal void RemoveCompleted(Delegate key)
        {
            if (m_Callbacks == null || key == null) return;
            var index = m_Callbacks.FindLastIndex(c => Equals(c.key, key));
            if (index >= 0) m_Callbacks.RemoveAt(index);
        }

        internal Task<T> GetTask<T>()
        {
            if (m_IsDone) return Task.FromResult(ResultAs<T>());
            var source = new TaskCompletionSource<T>();
            m_Callbacks.Add((null, op => source.TrySetResult(op.ResultAs<T>())));
            return source.Task;
        }

        internal T ResultAs<T>() => m_Result is T result ? result : default;

        internal void Release()
        {
            if (--m_RefCount > 0) return;
            m_RefCount = 1;
            m_Version++;
            var onRelease = m_OnRelease;
            m_OnRelease = null;
            onRelease?.Invoke();
        }

        internal static Exception InvalidHandle() => new Exception("Attempting to use an invalid operation handle");
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly Operation m_Operation;
        internal readonly int m_Version;

        internal AsyncOperationHandle(Operation operation, int version)
        {
            m_Operation = operation;
            m_Version = version;
        }

        private Operation Op => IsValid() ? m_Operation : throw Operation.InvalidHandle();

        public bool IsValid() => m_Operation != null && m_Operation.m_Version == m_Version;

        /// <summary>True once the operation finished; an invalid handle counts as done.</summary>
        public bool IsDone => !IsValid() || m_Operation.m_IsDone;

        public AsyncOperationStatus Status => Op.m_Status;

        public object Result => Op.m_Result;

        public Exception OperationException => Op.m_Exception;

        public float PercentComplete => Op.m_IsDone ? 1f : 0f;

        public Task<object> Task => Op.GetTask<object>();

        public event Action<AsyncOperationHandle> Completed
        {
            add
            {
                var op = Op;
                var handler = value;
                op.OnCompleted(value, o => handler(new AsyncOperationHandle(o, o.m_Version)));
            }
            remove => Op.RemoveCompleted(value);
        }

        public object WaitForCompletion()
        {
            var op = Op;
            op.WaitForCompletion();
            return op.m_Result;
        }

        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(m_Operation, m_Version);

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => !IsDone;

        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly Operation m_Operation;
        internal readonly int m_Version;

        internal AsyncOperationHandle(Operation operation)
        {
            m_Operation = operation;
            m_Version = operation.m_Version;
        }

        internal AsyncOperationHandle(Operation operation, int version)
        {
            m_Operation = operation;
            m_Version = version;
        }

        private Operation Op => IsValid() ? m_Operation : throw Operation.InvalidHandle();

        public bool IsValid() => m_Operation != null && m_Operation.m_Version == m_Version;

        /// <summary>True once the operation finished; an invalid handle counts as done.</summary>
        public bool IsDone => !IsValid() || m_Operation.m_IsDone;

        public AsyncOperationStatus Status => Op.m_Status;

        public TObject Result => Op.ResultAs<TObject>();

        public Exception OperationException => Op.m_Exception;

        public float PercentComplete => Op.m_IsDone ? 1f : 0f;

        /// <summary>Completes with the result, or with default when the operation failed.</summary>
        public Task<TObject> Task => Op.GetTask<TObject>();

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var op = Op;
                var handler = value;
                op.OnCompleted(value, o => handler(new AsyncOperationHandle<TObject>(o, o.m_Version)));
            }
            remove => Op.RemoveCompleted(value);
        }

        public TObject WaitForCompletion()
        {
            var op = Op;
            op.WaitForCompletion();
            return op.ResultAs<TObject>();
        }

        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(m_Operation, m_Version);

        /// <summary>One more hold on the operation: it is released only when every hold is.</summary>
        public AsyncOperationHandle<TObject> Acquire()
        {
            Op.m_RefCount++;
            return this;
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
            => new AsyncOperationHandle(handle.m_Operation, handle.m_Version);

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => !IsDone;

        void IEnumerator.Reset() { }
    }
}
