/*
 * Returns a fixed status every tick; at the default Running it holds its branch until result is
 * changed by the inspector or by code.
 */
using System;
using BehaviorDesigner;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine.Serialization;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskCategory("AI")]
    public class WaitTaskStatus : Action
    {
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name Result.
        /// </summary>
        [FormerlySerializedAs("Result")] public TaskStatus result = TaskStatus.Running;


        public override TaskStatus OnUpdate()
        {
            return result;
        }
    }
}
