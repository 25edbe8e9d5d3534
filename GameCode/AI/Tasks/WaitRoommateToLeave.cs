/*
 * Marks this guest's controller as leaving when the task starts. It then stays Running while the
 * controller reports a roommate who is not leaving yet, and succeeds once there are none.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskDescription("等待队友一起退房")]
    [TaskCategory("AI/Guest")]
    public class WaitRoommateToLeave : Action
    {
        GuestController _controller;
        
        public override void OnStart()
        {
            _controller = GetComponent<GuestController>();
            _controller.IsLeaving = true;
        }

        // 等到房间内所有客户都正在折叠行李才可以 
        public override TaskStatus OnUpdate()
        {
            if (_controller.HasMateNotLeaving())
                return TaskStatus.Running;
            
            return TaskStatus.Success;
        }
    }
}
