/*
 * Runs an ordered list of loading tasks behind a loading-screen prefab and drives its progress bar
 * and message text. Callers get the instance through the static StartLoading, queue tasks with
 * AddTask or InsertTask, then call the instance StartLoading. From then on each Update polls the
 * current task and advances to the next one when it reports done. Every task carries a weight
 * (taskStep), and the bar shows the accumulated weight over the total weight without ever moving
 * backwards. When the list runs out, the state is reset, the object is optionally destroyed and
 * the one-shot Complete event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace GameCode
{
    public class GameLoading : Core.Singleton<GameCode.GameLoading>, ILoadingTaskListener
    {
        [UnityEngine.SerializeField] private UnityEngine.UI.Image loadingProgress;
        [UnityEngine.SerializeField] private UnityEngine.UI.Text message;
        [UnityEngine.SerializeField] public bool destroyWhenComplete = true;
        /// <summary>
        /// Sum of all queued task weights; the denominator of the progress bar.
        /// </summary>
        private float _totalStepLength;
        /// <summary>
        /// Accumulated weight shown so far; it is only ever raised while loading.
        /// </summary>
        private float _currLoadingValue;
        /// <summary>
        /// -1 means no task has started yet.
        /// </summary>
        private int _currLoadingTaskIndex = -1;
        /// <summary>
        /// Progress weight at which the current task began.
        /// </summary>
        private float _currTaskStartValue;
        private List<GameCode.LoadingTask> _loadingTasks;
        private GameCode.LoadingTask _currLoadingTask;
        private const string File = "GameLoading";
        public event Action Complete;
        public event Action<GameCode.LoadingTask> TaskStart;
        public event Action<GameCode.LoadingTask> TaskDone;
        public LoadingStatus Status { get; set; }
        /// <summary>
        /// True only while an instance exists and is loading; UnityEngine.Object's bool conversion
        /// makes a destroyed instance count as absent.
        /// </summary>
        public static bool IsActive => (bool) GameCode.GameLoading.instance && GameCode.GameLoading.instance.Status == LoadingStatus.Loading;

        public static void StartLoading(Action<GameCode.GameLoading> action)
        {
            // With an existing instance the callback runs synchronously; otherwise the prefab is
            // instantiated through Addressables and the callback runs after that completes.
            if ((bool) GameCode.GameLoading.instance)
            {
                action?.Invoke(GameCode.GameLoading.instance);
            }
            else
                UnityEngine.AddressableAssets.Addressables.InstantiateAsync("GameLoading").Completed +=
                    handle =>
                    {
                        if (handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                        {
                            action?.Invoke(GameCode.GameLoading.instance);
                        }
                        else
                        {
                            // On failure an error is logged and the whole request, callback
                            // included, is retried after 3 seconds, repeating until instantiation
                            // succeeds.
                            Core.Dbg.Error("载入加载场景失败,稍后重试");
                            UniRx.Observable.Timer(TimeSpan.FromSeconds(3.0)).DoOnCompleted(
                                () => GameCode.GameLoading.StartLoading(action)).Subscribe();
                        }
                    };
        }

        private void SetProgressBar(float value) => this.loadingProgress.fillAmount = value;

        protected override void OnAwake() => this._loadingTasks = new List<GameCode.LoadingTask>(32);

        private void Update() => this.OnUpdate(UnityEngine.Time.deltaTime);

        private void OnUpdate(float deltaTime)
        {
            // Idle and Error both stop polling; only StartLoading switches to Loading.
            if (this.Status != LoadingStatus.Loading)
                return;
            this.Loading(deltaTime);
        }

        private void Loading(float deltaTime)
        {
            if (this._currLoadingTask == null)
            {
                Core.Dbg.ErrorT(this, "载入错误,任务为空");
            }
            else
            {
                try
                {
                    // Completion is checked before progress is read, so a finished task moves the
                    // bar only through CorrectLoadingProgress.
                    if (this._currLoadingTask.IsDone())
                    {
                        this.NextLoadingTask();
                    }
                    else
                    {
                        this._currLoadingTask.OnUpdate(deltaTime);
                        float realProgValue = this._currLoadingTask.GetRealProgValue();
                        // Maps the task's 0..1 progress onto its weight range. Example: weights 2,
                        // 3 and 5 (total 10), second task started at 2, progress 0.5 gives 3.5,
                        // shown as 0.35.
                        float taskValue = UnityEngine.Mathf.Lerp(this._currTaskStartValue, this._currTaskStartValue + this._currLoadingTask.taskStep, realProgValue);
                        // Max keeps the bar from moving backwards when a work's progress dips.
                        this._currLoadingValue = UnityEngine.Mathf.Max(this._currLoadingValue, taskValue);
                        this.SetProgressBar(this._currLoadingValue / this._totalStepLength);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from polling marks the task errored, shows "Error" and
                    // switches to Error, which stops all further updates until ResetLoading and
                    // StartLoading run again.
                    Core.Utility.Error(ex, nameof(Loading));
                    if (this._currLoadingTask != null)
                        this._currLoadingTask.error = true;
                    this.message.text = "Error";
                    this.Status = LoadingStatus.Error;
                }
            }
        }

        private float CalcCurrTaskStepStartValue()
        {
            // Sums weights up to and including the current index, which is where the current task
            // ends. It is called just before the index advances, so the result is where the next
            // task begins; with weights 2, 3, 5 and index 0 it returns 2.
            float stepSum = 0.0f;
            for (int index = 0; index < this._loadingTasks.Count; ++index)
            {
                stepSum += this._loadingTasks[index].taskStep;
                if (index == this._currLoadingTaskIndex)
                    break;
            }

            return stepSum;
        }

        private void CorrectLoadingProgress()
        {
            if (this._currLoadingTaskIndex == -1)
            {
                // Before the first task nothing has been done, so the bar is emptied.
                this.SetProgressBar(0.0f);
            }
            else
            {
                float startValue = this.CalcCurrTaskStepStartValue();
                // Snaps progress to the finished task's full weight even if its works never
                // reported 1.
                this._currLoadingValue = UnityEngine.Mathf.Max(this._currLoadingValue, startValue);
                this.SetProgressBar(this._currLoadingValue / this._totalStepLength);
            }
        }

        private GameCode.LoadingTask GetTaskOfIndex(int index)
        {
            return index >= 0 && index < this._loadingTasks.Count ? this._loadingTasks[index] : null;
        }

        private GameCode.LoadingTask GetTaskOfName(string taskName)
        {
            return this._loadingTasks.FirstOrDefault<GameCode.LoadingTask>(
                lt => string.Equals(lt.taskName, taskName));
        }

        private void NextLoadingTask()
        {
            if (this.Status == LoadingStatus.Loading)
            {
                this.CorrectLoadingProgress();
                this._currTaskStartValue = this._currLoadingValue;
                // An index past the end yields null, which ends loading.
                this._currLoadingTask = this.GetTaskOfIndex(++this._currLoadingTaskIndex);
                if (this._currLoadingTask == null)
                {
                    this.EndLoading();
                }
                else
                {
                    // Shows the task's localized name before its works start.
                    this._currLoadingTask.OnNameText(this.message);
                    this._currLoadingTask.OnStart();
                }
            }
        }

        public void ResetLoading()
        {
            // Clears tasks and progress and returns to Idle; TaskStart and TaskDone subscribers
            // are kept.
            this.message.text = string.Empty;
            this.Status = LoadingStatus.Idle;
            this._loadingTasks.Clear();
            this._currLoadingValue = 0.0f;
            this._currLoadingTaskIndex = -1;
            this._totalStepLength = 0.0f;
            this._currLoadingTask = null;
        }

        private void AddTask(GameCode.LoadingTask task)
        {
            // Weight is counted when a task is queued, so tasks added after loading starts still
            // enlarge the denominator.
            this._totalStepLength += task.taskStep;
            this._loadingTasks.Add(task);
        }

        public void InsertTask<T>(int index, string taskName, float taskStep, Action<T> work) where T : GameCode.BaseLoadingWork, ILoadingWork, new()
        {
            // Unlike AddTask<T>, this rejects a duplicate task name with an error log, and it
            // returns nothing.
            if (this.GetTaskOfName(taskName) != null)
                Core.Dbg.ErrorT(this, "加载任务重复:" + taskName);
            else
            {
                this._loadingTasks.Insert(index, this.CreateTask<T>(taskName, taskStep, work));
                this._totalStepLength += taskStep;
            }
        }

        private GameCode.LoadingTask CreateTask<T>(string taskName, float taskStep, Action<T> work) where T : GameCode.BaseLoadingWork, ILoadingWork, new()
        {
            // The loader registers itself as listener so that task start and finish are relayed
            // through TaskStart and TaskDone.
            GameCode.LoadingTask task = new GameCode.LoadingTask(taskName, taskStep) {
                listener = this
            };
            task.AddWork<T>(work);
            return task;
        }

        public GameCode.LoadingTask AddTask<T>(string taskName, float taskStep, Action<T> work) where T : GameCode.BaseLoadingWork, ILoadingWork, new()
        {
            GameCode.LoadingTask task = this.CreateTask<T>(taskName, taskStep, work);
            this.AddTask(task);
            return task;
        }

        public void StartLoading()
        {
            // Switches to Loading before advancing, because NextLoadingTask does nothing in any
            // other state.
            this.Status = LoadingStatus.Loading;
            this.NextLoadingTask();
        }

        private void EndLoading()
        {
            // Reset runs before Complete fires, so handlers see an idle loader with no tasks.
            this.ResetLoading();
            if (this.destroyWhenComplete)
                UnityEngine.Object.Destroy(this.gameObject);
            this.Complete?.Invoke();
            // Clearing makes Complete subscribers fire once per run.
            this.Complete = null;
        }

        public void OnTaskDone(GameCode.LoadingTask lt)
        {
            this.TaskDone?.Invoke(lt);
        }

        public void OnTaskStart(GameCode.LoadingTask lt)
        {
            this.TaskStart?.Invoke(lt);
        }
    }
}
