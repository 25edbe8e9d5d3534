/*
 * Drives a car along the road and checks the parking room's slots in index order as it reaches
 * each slot's entry point. The first unlocked, empty slot is written to the shared variables and
 * ends the task with Success. A locked slot, running out of slots, or the base move ending all
 * make it fail.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace GameCode.AI.Tasks
{
	/// <summary>
	/// 汽车找当前通路上离它最近的一个空车位
	/// </summary>
	[Serializable]
	[TaskCategory("AI/Car")]
	public class CarMoveFarmParkingSlot : CarMoveTo
	{
		public ParkingSlot ParkingSlot { get; set; }

		public SharedRoom parkingLot;//车库房间的引用
		public SharedVector2 parkingSlotPos;//释放位置
		public SharedVector2 parkingSlotEnterPos;//释放位置
		public SharedParkingSlot parkingSlot=default;//车位
		
		private int _currIndex;
		private RoomParking _parkingRoom;
		
		public override void OnStart()
		{
			base.OnStart();
			_parkingRoom = (RoomParking) parkingLot.Value;
			// The search always starts from slot 0.
			NextParkingSlot(0);
		}

		private void NextParkingSlot(int index)
		{
			_currIndex = index;
			ParkingSlot =  _parkingRoom.FindOfIndex(index);
		}

		public override TaskStatus OnUpdate()
		{
			if (ParkingSlot is null)return TaskStatus.Failure;
			if (base.OnUpdate() == TaskStatus.Running)
			{
				float distance = this.ParkingSlot.checkDistance;
				Vector2 enterPoint = ParkingSlot.enterPoint.position;
				// checkDistance is compared with a squared distance, so it acts as a squared
				// radius.
				if (Vector2.SqrMagnitude(enterPoint - (Vector2)gameObject.transform.position) <= distance)
				{
					if (!ParkingSlot.Unlocked) return TaskStatus.Failure;
					if (ParkingSlot.Empty)
					{
						parkingSlot.Value = ParkingSlot;
						parkingSlotPos.Value = ParkingSlot.pos;
						parkingSlotEnterPos.Value = enterPoint;
						return TaskStatus.Success;
					}
					else
					{
						// An occupied slot moves the search to the next index. If there is no next
						// slot, the following update fails.
						NextParkingSlot(_currIndex + 1);
					}
				}
				return TaskStatus.Running;
			}
			// Any result from the base move other than Running, including reaching its target,
			// counts as failure.
			return TaskStatus.Failure;
		}
	}
}
