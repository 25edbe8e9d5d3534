/*
 * Guide task that calls a named method on the GuideBehaviour of the task's target GameObject,
 * passing typed arguments set in the inspector.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace GameCode.AI.Tasks.Guide
{
    [Serializable]
    [TaskCategory("AI/Guide")]
    public class InvokeGuideBehaviourFunction : InvokeFunctionTV
    {
        protected override Component GetComponent(GameObject target)
        {
            return target.GetComponent<GuideBehaviour>();
        }
    }
}
