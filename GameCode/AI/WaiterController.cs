/*
 * A worker that handles finished orders. Check-in and check-out orders pay and complete only when
 * the hotel accepts the leader's group, and fail otherwise; any other order type always pays and
 * completes. Payment is the room's ticket gain, shown as a pop at the group leader. Serving starts
 * one of two named animations chosen by Utility.Select, and finishing returns to idle.
 */
using Core;
using UnityEngine;

namespace GameCode.AI
{
	public class WaiterController : WorkerController
	{
		public override void OnServeFinish(Order order)
		{
			var orderer = order.orderer;
			if (order.type == OrderType.CheckIn)
			{
				if (Singleton<HotelManager>.instance.CheckIn(orderer.Leader.Group))
				{
					Singleton<HotelManager>.instance.AddMoneyWithPop(Room.GetRoomTicketMoneyGain(), orderer.Leader.gameObject);
					order.Complete();
				}
				else
				{
					order.Fail();
				}
			}
			else if (order.type == OrderType.CheckOut)
			{
				if (Singleton<HotelManager>.instance.CheckOut(order.orderer.Leader.Group))
				{
					Singleton<HotelManager>.instance.AddMoneyWithPop(Room.GetRoomTicketMoneyGain(), orderer.Leader.gameObject);
					order.Complete();
				}
				else
				{
					order.Fail();
				}
			}
			else
			{
				Singleton<HotelManager>.instance.AddMoneyWithPop(Room.GetRoomTicketMoneyGain(), orderer.Leader.gameObject);
				order.Complete();
			}
			GetComponent<AgentAnimator>().Play(AgentAnimType.Idle);
		}

		public override void OnServeStart(Order order)
		{
			GetComponent<AgentAnimator>().PlayWithName(Utility.Select("DaDianHua","XieZi"));
		}
	}
}
