/*
 * Puts the target's AgentController into the shared room, logging and failing when the room or
 * target is missing.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;

namespace GameCode.AI.Tasks
{
	[System.Serializable]
	[TaskCategory("AI/Room")]
	public class EnterRoom : Action
	{
		public SharedRoom room;
		public SharedGameObject target;
	
		public override TaskStatus OnUpdate()
		{
			if (room.Value == null)
			{
				Dbg.Error($"{GetType()}:room missing");
				return TaskStatus.Failure;
			}
			if (target.Value == null)
			{
				Dbg.Error($"{GetType()}:target missing");
				return TaskStatus.Failure;
			}
			target.Value.GetComponent<AgentController>().EnterRoom(room.Value);
			return TaskStatus.Success;
		}

		/// <summary>
		/// The reverse step, called by LeaveRoom. It returns false without acting when the room,
		/// target or controller is missing, so the caller can fall back.
		/// </summary>
		public bool Leave()
		{
			if (room.Value == null) return false;
			if (target.Value== null) return false;
			var agent = target.Value.GetComponent<AgentController>();
			if (agent)
			{
				agent.LeaveRoom(room.Value);
				return true;
			}
			return false;
		}
	}
}
