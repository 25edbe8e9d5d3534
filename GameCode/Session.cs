/*
 * Ties async GameObject instantiations to a session id. StartSession disposes the previous
 * CompositeDisposable and makes a new GUID id. A load captured under an older id has its result
 * released when it finishes, and an exception is raised. BeginSession only reads the current id
 * and never starts a session.
 */
using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace GameCode
{
    public struct SessionId
    {
        public string value;

        public static SessionId Generate()
        {
            return new SessionId()
            {
                value = Guid.NewGuid().ToString()
            };
        }
    }

    public static class Session
    {
        public static SessionId Id { get; private set; }
        public static CompositeDisposable SessionDisposer { get; private set; }

        private static bool InSession(SessionId sessionId)
        {
            // Ids compare case-insensitively.
            return string.Equals(sessionId.value, Id.value, StringComparison.OrdinalIgnoreCase);
        }

        public static SessionId StartSession()
        {
            SessionDisposer?.Dispose();
            SessionDisposer = new CompositeDisposable();

            Id = SessionId.Generate();
            return Id;
        }

        public static SessionId BeginSession()
        {
            return Id;
        }

        /// <summary>
        /// Returns true while the id matches the current one; otherwise it releases the instance
        /// and returns false. A null object returns false without any release, so both WithSession
        /// and AddToSession throw for it.
        /// </summary>
        public static bool EndSession(this SessionId sessionId, GameObject gameObject)
        {
            if (gameObject == null) return false;
            if (InSession(sessionId)) return true;
            gameObject.ReleaseInstance();
            return false;
        }

        public static Task<GameObject> WithSession(this Task<GameObject> task)
        {
            var sessionId = BeginSession();
            return task.ContinueWithOnMT((t) =>
            {
                // An unfinished task is passed over without a session check.
                if (!t.IsCompleted) return;
                else if (!sessionId.EndSession(t.Result))
                {
                    throw new Exception("OutOfSession");
                }
            });
        }

        public static Task<GameObject> WithSession(this AsyncOperationHandle<GameObject> handle)
        {
            return handle.Task.WithSession();
        }

        /// <summary>
        /// Captures the id now, and the Completed handler checks it later, throwing if the session
        /// changed in between. The same handle is returned so calls can be chained.
        /// </summary>
        public static AsyncOperationHandle<GameObject> AddToSession(this AsyncOperationHandle<GameObject> handle)
        {
            var session = BeginSession();
            handle.Completed += operationHandle =>
            {
                if (!session.EndSession(handle.Result))
                {
                    throw new Exception("AsyncOperationHandle OutOfSession");
                }
            };
            return handle;
        }
    }
}
