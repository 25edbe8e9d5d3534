// Stand-in for Behavior Designer's task classes: Task with its lifecycle hooks, Action, Conditional, ParentTask, Composite, Decorator and TaskStatus.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    /// <summary>What a task reports from OnUpdate. Inactive: not run (a parent that ran no child reports it by default).</summary>
    public enum TaskStatus
    {
        Inactive,
        Failure,
        Success,
        Running
    }

    /// <summary>
    /// One node of a tree. The tree calls OnAwake once when it is built, OnStart when the task starts running, OnUpdate on each
    /// tick while it runs, and OnEnd when it finishes or the tree stops.
    /// </summary>
    [Serializable]
    public abstract class Task
    {
        [SerializeField] private string friendlyName = string.Empty;

        [NonSerialized] private Behavior owner;

        [NonSerialized] protected GameObject gameObject;

        [NonSerialized] protected Transform transform;

        /// <summary>Set while the task runs (between OnStart and OnEnd).</summary>
        [NonSerialized] internal bool m_Running;

        /// <summary>The name that FindTaskWithName looks for.</summary>
        public string FriendlyName
        {
            get => friendlyName;
            set => friendlyName = value;
        }

        /// <summary>The tree that runs this task.</summary>
        public Behavior Owner
        {
            get => owner;
            set => owner = value;
        }

        internal void Bind(Behavior behavior)
        {
            owner = behavior;
            gameObject = behavior.gameObject;
            transform = behavior.transform;
        }

        public virtual void OnAwake()
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual TaskStatus OnUpdate() => TaskStatus.Success;

        public virtual void OnEnd()
        {
        }

        public virtual void OnPause(bool paused)
        {
        }

        /// <summary>Resets the task's fields to their defaults (an editor action; the tree never calls it).</summary>
        public virtual void OnReset()
        {
        }

        /// <summary>Called on every task of the tree when the tree ends (finished or stopped).</summary>
        public virtual void OnBehaviorComplete()
        {
        }

        protected T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>The given object, or the tree's own GameObject when it is null.</summary>
        protected GameObject GetDefaultGameObject(GameObject go) => go == null ? gameObject : go;

        /// <summary>Runs a coroutine on the tree's component.</summary>
        protected Coroutine StartCoroutine(IEnumerator routine) => owner.StartCoroutine(routine);

        protected void StopCoroutine(Coroutine routine) => owner.StopCoroutine(routine);

        public override string ToString() => string.IsNullOrEmpty(friendlyName) ? GetType().Name : friendlyName;
    }

    /// <summary>A leaf task that does something.</summary>
    [Serializable]
    public abstract class Action : Task
    {
    }

    /// <summary>A leaf task that tests something.</summary>
    [Serializable]
    public abstract class Conditional : Task
    {
    }

    /// <summary>
    /// A task with children. The tree asks CanExecute and CurrentChildIndex before each child, runs that child, and passes its
    /// result to OnChildExecuted; when CanExecute is false the parent ends with OverrideStatus(last child status), or with
    /// OverrideStatus() when it ran no child. A child already run in this tick is run again on the next tick.
    /// </summary>
    [Serializable]
    public abstract class ParentTask : Task
    {
        [SerializeField] public List<Task> children = new List<Task>();

        /// <summary>The running child and its index, kept between ticks.</summary>
        [NonSerialized] internal Task m_RunningChild;
        [NonSerialized] internal int m_RunningChildIndex;
        [NonSerialized] internal TaskStatus m_LastChildStatus;
        [NonSerialized] internal bool m_RanChild;

        public virtual bool CanExecute() => true;

        public virtual int CurrentChildIndex() => 0;

        public virtual void OnChildExecuted(TaskStatus childStatus)
        {
        }

        public virtual void OnConditionalAbort(int childIndex)
        {
        }

        /// <summary>A child's result as this parent passes it on (decorators change it).</summary>
        public virtual TaskStatus Decorate(TaskStatus status) => status;

        /// <summary>The parent's result when it ran no child.</summary>
        public virtual TaskStatus OverrideStatus() => TaskStatus.Inactive;

        /// <summary>The parent's result from the status of its last child.</summary>
        public virtual TaskStatus OverrideStatus(TaskStatus status) => status;
    }

    /// <summary>A parent that runs several children.</summary>
    [Serializable]
    public abstract class Composite : ParentTask
    {
    }

    /// <summary>A parent with one child whose result it can change. By default it runs the child once.</summary>
    [Serializable]
    public abstract class Decorator : ParentTask
    {
        [NonSerialized] private TaskStatus executionStatus = TaskStatus.Inactive;

        public override bool CanExecute() => executionStatus == TaskStatus.Inactive || executionStatus == TaskStatus.Running;

        public override void OnChildExecuted(TaskStatus childStatus) => executionStatus = childStatus;

        public override void OnEnd() => executionStatus = TaskStatus.Inactive;
    }
}
