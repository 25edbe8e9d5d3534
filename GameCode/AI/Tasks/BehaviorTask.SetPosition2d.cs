/*
 * Places a target object at a given 2D point in one step. OnStart picks the object, falling back
 * to the task's own object when the shared one is empty, and caches its Transform. OnUpdate then
 * writes the position and succeeds, or logs a warning and fails when no Transform is cached.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI")]
    public class SetPosition2d : Action
    {
        public SharedGameObject targetGameObject;
        public SharedVector2   position;
        
        private Transform    targetTransform;
        private GameObject prevGameObject;

        public override void OnStart()
        {
            var defaultGameObject = GetDefaultGameObject(targetGameObject.Value);
            // The Transform is cached and only looked up again when the target object changes.
            if (defaultGameObject != prevGameObject) {
                targetTransform = defaultGameObject.GetComponent<Transform>();
                prevGameObject = defaultGameObject;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (targetTransform == null)
            {
                Debug.LogWarning("Transform is null");
                return TaskStatus.Failure;
            }

            // Only the 2D position is set through Tools.SetPosVector2.
            Tools.SetPosVector2(targetTransform, position.Value);
            return TaskStatus.Success;
        }

        /// <summary>
        /// Clears both inputs so the task needs new ones when it is reused. The cached Transform
        /// and the previous object are kept.
        /// </summary>
        public override void OnReset()
        {
            targetGameObject = null;
            position         = Vector2.zero;
        }
    }
}
