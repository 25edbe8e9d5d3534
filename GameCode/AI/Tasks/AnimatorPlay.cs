/*
 * Plays an animation on the target's AgentAnimator: the chosen enum type when animName is empty,
 * otherwise the named clip.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;
using UnityEngine;

namespace GameCode.AI.Tasks
{
	[System.Serializable]
	[TaskCategory("AI")]
	public class AnimatorPlay : Action
	{
		public SharedGameObject target;
		public AgentAnimType animType;
		public SharedString animName;//当动作为自定义时有效

		public override TaskStatus OnUpdate()
		{
			if (target.Value == null)
			{
				Dbg.ErrorT(this, $"target missing,{gameObject},{Owner.BehaviorName}");
				// A missing target or animator is logged but still returns Success, so the tree
				// moves on past this task.
				return TaskStatus.Success;
			}
			AgentAnimator animator = target.Value.GetComponent<AgentAnimator>();
			if (animator == null)
			{
				Dbg.ErrorT(this, $"target missing,{gameObject},{Owner.BehaviorName}");
				return TaskStatus.Success;
			}
			
			if (string.IsNullOrEmpty(animName.Value))
			{
				animator.Play(animType);
			}
			else
			{
				animator.PlayWithName(animName.Value);
			}
			
			return TaskStatus.Success;
		}
	}
}
