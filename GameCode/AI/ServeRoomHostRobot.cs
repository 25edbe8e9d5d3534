/*
 * Starts this worker on the given room with a serve limit of 100, then fires the Work state.
 */
using Config;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.AI
{
	/// <summary>
	/// 服务员机器人
	/// </summary>
	public class ServeRoomHostRobot : ServeWorkerController
	{
		public void StartRobot(Room room)
		{
			this.Room = room;
			StartWorkerThread(100);
			state.FireState((int)ActionType.Work);
		}
	}
}
