/*
 * Drives a progress value that creeps toward a cap until a completion predicate turns true, then
 * jumps to full. The predicate is either constant true or a check over the tracked Tasks that
 * rethrows a faulted task's inner exception. LoadingTask swallows that throw in IsDone, but
 * GetProgress also calls IsDone, so the exception reaches GameLoading.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core;

namespace GameCode
{
    public class FakeTimeWork : BaseLoadingWork, ILoadingWork
    {
        public float maxFillAmount = 0.96f;
        public float fillSpeed = 0.1f;
        /// <summary>
        /// Null counts as done.
        /// </summary>
        public Func<bool> isDone;
        private float _currFillAmount;
        private readonly List<Task> _tasks = new List<Task>(8);

        public void AsTask(Task task)
        {
            if (task == null)
                this.AsDone();
            else
            {
                this.AddTask(task);
                this.AsTask();
            }
        }

        public void AsTask()
        {
            // Replaces any earlier predicate; an empty task list counts as done.
            this.isDone = () =>
            {
                bool allCompleted = true;
                foreach (Task current in this._tasks)
                {
                    if (current.IsFaulted)
                    {
                        AggregateException exception = current.Exception;
                        // The faulted task's inner exception is rethrown, so a failure surfaces
                        // instead of passing as completion.
                        if (exception?.InnerException != null)
                            throw exception.InnerException;
                    }

                    if (!current.IsCompleted)
                        allCompleted = false;
                }

                return allCompleted;
            };
        }

        public void AddTask(Task task)
        {
            if (task == null)
                return;
            if (this.isDone == null)
                this.AsTask();
            Utility.Union(this._tasks, task);
        }

        /// <summary>
        /// Overwrites any task predicate, so tasks added earlier are no longer waited on.
        /// </summary>
        public void AsDone() => this.isDone = () => true;

        public float GetProgress()
        {
            if (this.IsDone())
                this._currFillAmount = 1f;
            else
                this._currFillAmount = UnityEngine.Mathf.Min(this.maxFillAmount,
                    this.fillSpeed * UnityEngine.Time.unscaledDeltaTime + this._currFillAmount);
            return this._currFillAmount;
        }

        public bool IsDone() => this.isDone == null || this.isDone();

        public bool Ignore => false;
    }
}
