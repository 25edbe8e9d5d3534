/*
 * Triggers the guest's pack-and-leave step from the tree. After checking that the guest exists, it
 * returns Success and defers the GuestController call to the end of the frame through a coroutine.
 */
using System;
using System.Collections;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskDescription("整理退房")]
    [TaskCategory("AI/Guest")]
    public class PackAndLeave : Action
    {
        public SharedGameObject guest;

        public override TaskStatus OnUpdate()
        {
            if (guest.Value == null)
            {
                Core.Dbg.Error($"{GetType()}:客户丢失");
                return TaskStatus.Failure;
            }

            // The controller call happens after this Success has been returned, so the tree
            // completes this update before the guest starts leaving.
            StartCoroutine(WaitBehaviourEnd());
            return TaskStatus.Success;
        }

        IEnumerator WaitBehaviourEnd()
        {
            yield return new WaitForEndOfFrame();
            
            var controller = guest.Value.GetComponent<GuestController>();
            // A guest without a GuestController is left alone.
            if (controller)
            {
                controller.PackAndLeave();
            }
        }
    }
}
