/*
 * An Invoke task that sets the inherited endOfFrame flag before handing control to the base
 * update.
 */
using System.Collections;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace GameCode.AI.Tasks
{
    [System.Serializable, TaskDescription("事件调用(帧末尾)"), TaskCategory("AI")]
    public class InvokeEndOfFrame : Invoke
    {
        public override TaskStatus OnUpdate()
        {
            // With no delegate assigned it succeeds at once and does not touch the base update.
            if (action == null) return TaskStatus.Success;
            endOfFrame = true;
            base.OnUpdate();
            // Whatever the base update returned, this task always reports Success.
            return TaskStatus.Success;
        }

        private IEnumerator WaitEndOfFrameToSend()
        {
            yield return new WaitForEndOfFrame();
            InvokeInternal();
        }
    }
}
