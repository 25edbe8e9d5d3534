/*
 * Takes the target agent out of a room. It tries the linked EnterRoom task first, then the shared
 * room, then the agent's current room, and every path returns Success.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace GameCode.AI.Tasks
{
	[System.Serializable]
	[TaskCategory("AI/Room")]
	public class LeaveRoom : Action
	{
		public SharedRoom room;
		public SharedGameObject target;
		public EnterRoom enterRoom;
		
		private AgentController _agent;

		public override void OnAwake()
		{
			// Resolved once on awake, so later changes to target are not seen.
			_agent = GetDefaultGameObject(target.Value).GetComponent<AgentController>();
		}

		private void AgentLeaveRoom(Room r = null)
		{
			if(_agent)
			{
				if (r)
				{
					_agent.LeaveRoom(r);
					return;
				}
				_agent.LeaveCurrRoom();
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			if (enterRoom != null && enterRoom.Leave()) return TaskStatus.Success;
			// When the shared variable itself is missing, nothing is left.
			if (room == null) return TaskStatus.Success;
			
			if (room.Value == null)
			{
				AgentLeaveRoom();
				return TaskStatus.Success;
			}
			AgentLeaveRoom(room.Value);
			return TaskStatus.Success;
		}
	}
}
