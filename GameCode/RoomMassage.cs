/*
 * Massage room whose agents play the sleep animation. Its workers neither start orders immediately
 * nor use tick time as the serve time. Each successful order pays the room service fee, with a
 * money pop at the orderer's leader.
 */
using Core;
using Cinemachine;
using Config;
using GameCode.AI;
using UnityEngine;

namespace GameCode
{
    public class RoomMassage : Room
    {
        public override AgentAnimType ParseAnimType(ItemType itemType)
        {
            return AgentAnimType.Sleep;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnCreateWorker(Worker worker)
        {
            // Workers without a controller are left unchanged.
            if (worker.controller)
            {
                worker.controller.StartOrderImmediately = false;
                worker.controller.UseTickTimeAsOrderServeTime = false;
            }
        }

        protected override void OnOrderStateChange(Order order)
        {
            if (order.status == OrderStatus.Success)
            {
                HotelManager.instance.AddMoneyWithPop(GetRoomServiceMoneyGain(), order.orderer.Leader.gameObject, false);
            }
        }
    }
}
