/*
 * Keeps running until the car reports all members in. TimeoutUpdate is checked first on each
 * update, and the task fails as soon as it returns true.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;

namespace GameCode.AI.Tasks
{
	/// <summary>
	/// 等待小车客人上车
	/// </summary>
	[System.Serializable]
	[TaskCategory("AI/Car")]
	public class WaitCarMembers : TimeoutAction
	{
		public SharedGameObject car;

		public override TaskStatus OnUpdate()
		{
			if(TimeoutUpdate())return TaskStatus.Failure;
			
			if (car.Value.GetComponent<CarController>().IsAllMembersIn())
			{
				return TaskStatus.Success;
			}
			return TaskStatus.Running;
		}
	}
}
