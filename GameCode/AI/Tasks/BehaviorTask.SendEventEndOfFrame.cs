/*
 * At start, finds a behavior tree on the target object, or on the task's own object when the
 * target is null. Each update starts a coroutine that sends a named event to that tree with up to
 * three arguments. The event goes out at the end of the current frame, while the task itself
 * reports Success immediately without waiting.
 */
using System.Collections;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace GameCode.AI.Tasks
{
    [TaskCategory("AI")]
    [TaskIcon("{SkinColor}SendEventIcon.png")]
    public class SendEventEndOfFrame : Action
    {
        [BehaviorDesigner.Runtime.Tasks.Tooltip("The GameObject of the behavior tree that should have the event sent to it. If null use the current behavior")]
        public SharedGameObject targetGameObject;
        [BehaviorDesigner.Runtime.Tasks.Tooltip("The event to send")]
        public SharedString eventName;
        [BehaviorDesigner.Runtime.Tasks.Tooltip("The group of the behavior tree that the event should be sent to")]
        public SharedInt group;
        [BehaviorDesigner.Runtime.Tasks.Tooltip("Optionally specify a first argument to send")] [SharedRequired]
        public SharedVariable argument1;
        [BehaviorDesigner.Runtime.Tasks.Tooltip("Optionally specify a second argument to send")] [SharedRequired]
        public SharedVariable argument2;
        [BehaviorDesigner.Runtime.Tasks.Tooltip("Optionally specify a third argument to send")] [SharedRequired]
        public SharedVariable argument3;

        private BehaviorTree behaviorTree;
        
        public override void OnStart()
        {
            var defaultGo = GetDefaultGameObject(targetGameObject.Value);
            var components = defaultGo.GetComponents<BehaviorTree>();
            // With one tree, that tree is used. With several, the first tree whose Group equals
            // group is used, or else the first one.
            if (components.Length == 1) {
                behaviorTree = components[0];
            } else if (components.Length > 1) {
                for (int i = 0; i < components.Length; ++i) {
                    if (components[i].Group == group.Value) {
                        behaviorTree = components[i];
                        break;
                    }
                }

                if (behaviorTree == null) {
                    behaviorTree = components[0];
                }
            }
        }
        

        public override TaskStatus OnUpdate()
        {
            // A new coroutine is started on every update, so each update sends one more event.
            StartCoroutine(WaitEndOfFrameToSend());
            return TaskStatus.Success;
        }

        private IEnumerator WaitEndOfFrameToSend()
        {
            // WaitForEndOfFrame resumes after the frame has been rendered, which is after every
            // task update in this frame.
            yield return new WaitForEndOfFrame();
            // The argument count is set by the first argument that is null or None, and all later
            // ones are ignored. Example: if argument1 is set, argument2 is None and argument3 is
            // set, only argument1 is sent.
            if (argument1 == null || argument1.IsNone) {
                behaviorTree.SendEvent(eventName.Value);
            } else if (argument2 == null || argument2.IsNone) {
                behaviorTree.SendEvent(eventName.Value, argument1.GetValue());
            } else if (argument3 == null || argument3.IsNone) {
                behaviorTree.SendEvent(eventName.Value, argument1.GetValue(), argument2.GetValue());
            } else {
                behaviorTree.SendEvent(eventName.Value, argument1.GetValue(), argument2.GetValue(), argument3.GetValue());
            }
        }

        public override void OnReset()
        {
            targetGameObject = null;
            // Only the target and the event name are reset. Group and the arguments keep their
            // values.
            eventName       = string.Empty;
        }
    }
}
