/*
 * A behavior-tree task that runs a C# delegate assigned from code and clears it through the hooks
 * it overrides from Invoke0.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskDescription("事件调用")]
    [TaskCategory("AI")]
    public class Invoke : Invoke0
    {
        /// <summary>
        /// Marked NonSerialized, so it is never saved with the tree and must be assigned from code
        /// at runtime.
        /// </summary>
        [NonSerialized] public System.Action action;

        protected override void StartInvoke()
        {
            // Does nothing when no delegate has been assigned.
            action?.Invoke();
        }

        protected override void ClearInvoke()
        {
            action = null;
        }
    }
}
