// Stand-in for Behavior Designer's Behavior and BehaviorTree components: a tree of tasks with its variables and events, run by BehaviorManager.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    /// <summary>
    /// The tree component. Assigning ExternalBehavior stops a running tree and builds this component's own copy of the asset's
    /// tasks and variables at once (OnAwake on each task); null gives an empty tree. EnableBehavior starts it (OnBehaviorStart) and
    /// BehaviorManager ticks it; when the root task finishes, ExecutionStatus is its result and OnBehaviorEnd fires.
    /// DisableBehavior() stops it (OnEnd on the running tasks, ExecutionStatus Inactive, OnBehaviorEnd); DisableBehavior(true)
    /// pauses it until the next EnableBehavior. Disabling the component stops the tree; Start and re-enabling start it when
    /// StartWhenEnabled is set.
    /// </summary>
    public abstract class Behavior : MonoBehaviour
    {
        public delegate void BehaviorHandler(Behavior behavior);

        public event BehaviorHandler OnBehaviorStart;

        public event BehaviorHandler OnBehaviorEnd;

        [SerializeField] private bool startWhenEnabled = true;
        [SerializeField] private ExternalBehavior externalBehavior;
        [SerializeField] private int group;
        [SerializeField] private string behaviorName = "Behavior";

        [NonSerialized] private Task m_Root;
        [NonSerialized] private List<Task> m_Tasks = new List<Task>();
        [NonSerialized] private List<SharedVariable> m_Variables = new List<SharedVariable>();
        [NonSerialized] private Dictionary<string, List<Delegate>> m_Events = new Dictionary<string, List<Delegate>>();
        [NonSerialized] private bool m_Built;
        [NonSerialized] private bool m_StartCalled;
        [NonSerialized] private bool m_Paused;
        [NonSerialized] private TaskStatus m_Status = TaskStatus.Inactive;
        /// <summary>Changes whenever the tree is built, started or ended, so a tick that a task's code ended stops touching it.</summary>
        [NonSerialized] private int m_Run;

        public bool StartWhenEnabled
        {
            get => startWhenEnabled;
            set => startWhenEnabled = value;
        }

        public ExternalBehavior ExternalBehavior
        {
            get => externalBehavior;
            set
            {
                if (m_Status == TaskStatus.Running) Stop();
                externalBehavior = value;
                Build();
            }
        }

        public int Group
        {
            get => group;
            set => group = value;
        }

        public string BehaviorName
        {
            get => behaviorName;
            set => behaviorName = value;
        }

        /// <summary>Running from EnableBehavior until the tree ends (also while paused); then the root's result, or Inactive when stopped.</summary>
        public TaskStatus ExecutionStatus => m_Status;

        private void Awake()
        {
            if (!m_Built && externalBehavior != null) Build();
        }

        private void Start()
        {
            m_StartCalled = true;
            if (startWhenEnabled) EnableBehavior();
        }

        private void OnEnable()
        {
            if (m_StartCalled && startWhenEnabled) EnableBehavior();
        }

        private void OnDisable()
        {
            if (m_Status == TaskStatus.Running) Stop();
        }

        private void OnDestroy()
        {
            if (BehaviorManager.instance != null) BehaviorManager.instance.Remove(this);
        }

        // ---- start and stop ----

        public void EnableBehavior()
        {
            if (m_Root == null) return;
            var manager = BehaviorManager.GetOrCreate();
            if (m_Status == TaskStatus.Running)
            {
                manager.Add(this);
                if (m_Paused)
                {
                    m_Paused = false;
                    foreach (var task in m_Tasks.ToArray())
                    {
                        if (task.m_Running) task.OnPause(false);
                    }
                }
                return;
            }
            m_Run++;
            m_Status = TaskStatus.Running;
            manager.Add(this);
            OnBehaviorStart?.Invoke(this);
        }

        public void DisableBehavior() => DisableBehavior(false);

        public void DisableBehavior(bool pause)
        {
            if (m_Status != TaskStatus.Running) return;
            if (!pause)
            {
                Stop();
                return;
            }
            if (m_Paused) return;
            m_Paused = true;
            if (BehaviorManager.instance != null) BehaviorManager.instance.Remove(this);
            foreach (var task in m_Tasks.ToArray())
            {
                if (task.m_Running) task.OnPause(true);
            }
        }

        /// <summary>Ends a running tree from outside: OnEnd on its running tasks (deepest first), OnBehaviorComplete, OnBehaviorEnd.</summary>
        private void Stop()
        {
            m_Run++;
            m_Status = TaskStatus.Inactive;
            m_Paused = false;
            if (BehaviorManager.instance != null) BehaviorManager.instance.Remove(this);
            var tasks = m_Tasks.ToArray();
            for (var i = tasks.Length - 1; i >= 0; i--)
            {
                if (tasks[i] is ParentTask parent) parent.m_RunningChild = null;
                if (!tasks[i].m_Running) continue;
                tasks[i].m_Running = false;
                tasks[i].OnEnd();
            }
            End(tasks);
        }

        /// <summary>The root finished with this status.</summary>
        private void Complete(TaskStatus status)
        {
            m_Run++;
            m_Status = status;
            if (BehaviorManager.instance != null) BehaviorManager.instance.Remove(this);
            End(m_Tasks.ToArray());
        }

        private void End(Task[] tasks)
        {
            foreach (var task in tasks) task.OnBehaviorComplete();
            OnBehaviorEnd?.Invoke(this);
        }

        private void Build()
        {
            m_Run++;
            m_Built = true;
            m_Root = null;
            m_Tasks = new List<Task>();
            m_Variables = new List<SharedVariable>();
            m_Status = TaskStatus.Inactive;
            m_Paused = false;
            if (externalBehavior == null) return;
            behaviorName = externalBehavior.name;
            m_Root = TreeCopy.Build(externalBehavior, m_Variables);
            TreeCopy.Collect(m_Root, m_Tasks);
            foreach (var task in m_Tasks) task.Bind(this);
            foreach (var task in m_Tasks.ToArray()) task.OnAwake();
        }

        // ---- ticking ----

        /// <summary>One tick: runs the tree from its root down to the running tasks.</summary>
        internal void Tick()
        {
            if (m_Status != TaskStatus.Running || m_Paused || m_Root == null) return;
            var run = m_Run;
            var status = Execute(m_Root, run);
            if (m_Run == run && status != TaskStatus.Running) Complete(status);
        }

        /// <summary>OnStart when the task starts, OnUpdate (or its children), OnEnd when it finishes. Running if the run changed meanwhile.</summary>
        private TaskStatus Execute(Task task, int run)
        {
            if (!task.m_Running)
            {
                task.m_Running = true;
                if (task is ParentTask starting)
                {
                    starting.m_RunningChild = null;
                    starting.m_RanChild = false;
                    starting.m_LastChildStatus = TaskStatus.Inactive;
                }
                task.OnStart();
                if (m_Run != run) return TaskStatus.Running;
            }
            var status = task is ParentTask parent ? ExecuteParent(parent, run) : task.OnUpdate();
            if (m_Run != run) return TaskStatus.Running;
            if (status != TaskStatus.Running)
            {
                task.m_Running = false;
                task.OnEnd();
                if (m_Run != run) return TaskStatus.Running;
            }
            return status;
        }

        private TaskStatus ExecuteParent(ParentTask parent, int run)
        {
            List<int> ranThisTick = null;
            while (true)
            {
                Task child;
                int index;
                if (parent.m_RunningChild != null)
                {
                    child = parent.m_RunningChild;
                    index = parent.m_RunningChildIndex;
                }
                else
                {
                    var canExecute = parent.CanExecute();
                    if (m_Run != run) return TaskStatus.Running;
                    if (!canExecute) break;
                    index = parent.CurrentChildIndex();
                    if (m_Run != run) return TaskStatus.Running;
                    if (index < 0 || index >= parent.children.Count) break;
                    if (ranThisTick != null && ranThisTick.Contains(index)) return TaskStatus.Running;
                    child = parent.children[index];
                }
                (ranThisTick ??= new List<int>()).Add(index);
                var status = child == null ? TaskStatus.Inactive : Execute(child, run);
                if (m_Run != run) return TaskStatus.Running;
                if (status == TaskStatus.Running)
                {
                    parent.m_RunningChild = child;
                    parent.m_RunningChildIndex = index;
                    return TaskStatus.Running;
                }
                parent.m_RunningChild = null;
                status = parent.Decorate(status);
                if (m_Run != run) return TaskStatus.Running;
                parent.m_RanChild = true;
                parent.m_LastChildStatus = status;
                parent.OnChildExecuted(status);
                if (m_Run != run) return TaskStatus.Running;
            }
            return parent.m_RanChild ? parent.OverrideStatus(parent.m_LastChildStatus) : parent.OverrideStatus();
        }

        // ---- tasks ----

        public T FindTask<T>() where T : Task
        {
            foreach (var task in m_Tasks)
            {
                if (task is T found) return found;
            }
            return null;
        }

        public List<T> FindTasks<T>() where T : Task
        {
            var found = new List<T>();
            foreach (var task in m_Tasks)
            {
                if (task is T t) found.Add(t);
            }
            return found;
        }

        public Task FindTaskWithName(string taskName)
        {
            foreach (var task in m_Tasks)
            {
                if (task.FriendlyName == taskName) return task;
            }
            return null;
        }

        // ---- variables ----

        public SharedVariable GetVariable(string name) => Variables.Find(m_Variables, name);

        /// <summary>An existing variable of the same type takes the value; otherwise the item becomes the variable and bound tasks follow it.</summary>
        public void SetVariable(string name, SharedVariable item)
        {
            Variables.Set(m_Variables, name, item, out var replaced);
            if (replaced != null) TreeCopy.Rebind(m_Tasks, replaced, item);
        }

        /// <summary>Sets the variable's value (from a SharedVariable: its value); a name the tree lacks gets a new variable.</summary>
        public void SetVariableValue(string name, object value) => Variables.SetValue(m_Variables, name, value);

        // ---- events ----

        public void RegisterEvent(string name, System.Action handler) => AddHandler(name, handler);

        public void RegisterEvent<T>(string name, Action<T> handler) => AddHandler(name, handler);

        public void RegisterEvent<T, U>(string name, Action<T, U> handler) => AddHandler(name, handler);

        public void RegisterEvent<T, U, V>(string name, Action<T, U, V> handler) => AddHandler(name, handler);

        public void UnregisterEvent(string name, System.Action handler) => RemoveHandler(name, handler);

        public void UnregisterEvent<T>(string name, Action<T> handler) => RemoveHandler(name, handler);

        public void UnregisterEvent<T, U>(string name, Action<T, U> handler) => RemoveHandler(name, handler);

        public void UnregisterEvent<T, U, V>(string name, Action<T, U, V> handler) => RemoveHandler(name, handler);

        public void SendEvent(string name) => Raise(name);

        public void SendEvent<T>(string name, T arg1) => Raise(name, arg1);

        public void SendEvent<T, U>(string name, T arg1, U arg2) => Raise(name, arg1, arg2);

        public void SendEvent<T, U, V>(string name, T arg1, U arg2, V arg3) => Raise(name, arg1, arg2, arg3);

        private void AddHandler(string name, Delegate handler)
        {
            if (!m_Events.TryGetValue(name, out var handlers)) m_Events[name] = handlers = new List<Delegate>();
            handlers.Add(handler);
        }

        private void RemoveHandler(string name, Delegate handler)
        {
            if (m_Events.TryGetValue(name, out var handlers)) handlers.Remove(handler);
        }

        /// <summary>Calls the handlers registered under the name that take as many arguments as were sent.</summary>
        private void Raise(string name, params object[] args)
        {
            if (!m_Events.TryGetValue(name, out var handlers)) return;
            foreach (var handler in handlers.ToArray())
            {
                if (handler.GetType().GetMethod("Invoke").GetParameters().Length != args.Length) continue;
                if (handler is System.Action action)
                {
                    action();
                    continue;
                }
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    /// <summary>The tree component that agents carry.</summary>
    public class BehaviorTree : Behavior
    {
    }
}
