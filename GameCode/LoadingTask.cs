/*
 * A named, weighted step of the loading sequence, made of one or more works. It starts all its
 * works together and is finished when every work that is neither ignored nor timed out reports
 * done. Its progress is the plain mean of its works' progress. Completion is latched, so the
 * works' complete callbacks and the listener's OnTaskDone run once, on the first check that finds
 * everything done.
 */
using System;
using System.Collections.Generic;
using GameCode.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace GameCode
{
    public class LoadingTask
    {
        public string taskName;
        public float taskStep;
        private bool isCompleted;
        private readonly List<ILoadingWork> _works;
        public ILoadingTaskListener listener;
        public bool error;

        /// <summary>
        /// Also true for a task with no works, since TrueForAll holds on an empty list.
        /// </summary>
        public bool Ignore => this._works.TrueForAll(w => w.Ignore);

        public LoadingTask(string name, float step)
        {
            this.taskName = name;
            this.taskStep = step;
            this._works = new List<ILoadingWork>(8);
        }

        public AsyncOperationHandle<string> OnNameText(Text text)
        {
            return UITool.SetLocalizedString(text, "BuiltInTable", this.taskName, source =>
            {
                // The transform throws while error is set, instead of passing the localized string
                // through.
                if (this.error)
                    throw new Exception();
                return source;
            });
        }

        public void OnUpdate(float deltaTime)
        {
        }

        public void OnStart()
        {
            this.error = false;
            // Works start in insertion order, and the listener is told afterwards.
            foreach (ILoadingWork loadingWork in this._works)
                loadingWork.Start();
            this.listener?.OnTaskStart(this);
        }

        public bool IsDone()
        {
            if (this.isCompleted)
                return true;
            foreach (ILoadingWork work in this._works)
            {
                // Ignored and timed-out works are left out of the check, so a timeout lets the
                // task finish without that work.
                if (!work.Ignore && !work.IsTimeout())
                {
                    try
                    {
                        if (!work.IsDone())
                            return false;
                    }
                    catch
                    {
                        // A throwing work just keeps the task unfinished here; the same exception
                        // can still escape through GetRealProgValue.
                        return false;
                    }
                }
            }

            foreach (ILoadingWork work in this._works)
                work.Complete();

            // Latching stops the complete callbacks and OnTaskDone from firing again on later
            // polls.
            this.isCompleted = true;
            this.listener?.OnTaskDone(this);
            return true;
        }

        public float GetRealProgValue()
        {
            float progressSum = 0.0f;
            foreach (ILoadingWork work in this._works)
                progressSum += work.GetProgress();
            // A task without works is reported done by IsDone first, so GameLoading never reaches
            // this average for it.
            return progressSum / this._works.Count;
        }

        public void AddWork(ILoadingWork work) => this._works.Add(work);

        public void AddWork<T>(Action<T> lw) where T : BaseLoadingWork, ILoadingWork, new()
        {
            T work = new T();
            // The configuration callback waits until the work starts and receives the work itself,
            // so it can for example hand handles to an AsyncHandleWork.
            work.start = () => { lw?.Invoke(work); };
            this.AddWork(work);
        }
    }
}
