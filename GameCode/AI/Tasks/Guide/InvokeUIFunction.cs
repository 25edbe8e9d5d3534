/*
 * Guide task that calls a named method on a UI controller, which the UIManager singleton finds by
 * type name instead of taking it from a GameObject.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;
using GameCode.UI;
using UnityEngine;

namespace GameCode.AI.Tasks.Guide
{
    [Serializable]
    [TaskCategory("AI/Guide")]
    public class InvokeUIFunction : InvokeFunctionTV
    {
        public SharedString uiName;

        protected override GameObject GetTarget()
        {
            // No GameObject is needed here; the null target only shows up in the not-found log
            // message.
            return null;
        }

        protected override Component GetComponent(GameObject target)
        {
            var ctrl = Singleton<UIManager>.instance.FindCtrlOfTypeName(uiName.Value);
            if (ctrl == null)
            {
                // Logs but still returns null, so the base OnUpdate logs again and reports
                // Failure.
                Dbg.Error(string.Format("InvokeUIFunctionNotFound:{0},{1}", target, uiName.Value));
            }
            return ctrl;
        }
    }
}
