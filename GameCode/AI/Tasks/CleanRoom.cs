/*
 * Cleans the shared room, which is cast to RoomGuest, so any other room type throws on the cast.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;

namespace GameCode.AI.Tasks
{
	[System.Serializable]
	[TaskCategory("AI/Clean")]
	public class CleanRoom : Action
	{
		public SharedRoom room;
		public FindDirtyRoom findTask;
		
		public override TaskStatus OnUpdate()
		{
			if (room.Value == null)
			{
				Dbg.ErrorT(this, "房间丢失");
				return TaskStatus.Failure;
			}
			((RoomGuest)room.Value).CleanRoom();
			return TaskStatus.Success;
		}
	}
}
