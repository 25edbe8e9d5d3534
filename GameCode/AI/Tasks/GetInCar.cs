/*
 * Seats the guest in the car place that matches the guest's index, then starts the engine to wait
 * for the other members.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;

namespace GameCode.AI.Tasks
{
	/// <summary>
	/// 顾客上车
	/// </summary>
	[System.Serializable]
	[TaskCategory("AI/Car")]
	public class GetInCar : CarAction
	{
		public override TaskStatus OnUpdate()
		{
			// Fails when OnStart found no car or no guest.
			if (IsValid() == false)
			{
				Dbg.Error($"{GetType()}:error");
				return TaskStatus.Failure;
			}
			carController.FindPlace(guestController.Index).GetIn(guestController);
			carController.EngineStartAndWaitMembersForLeave();
			return TaskStatus.Success;
		}
	}
}
