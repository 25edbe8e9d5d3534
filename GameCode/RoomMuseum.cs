/*
 * Museum room whose agents play a visit animation and can use items of type None or IntroBoard. In
 * Awake, after the base setup, the static scene items under the room are appended to roomItems, so
 * later item searches include them. Workers do not start orders immediately or use tick time as
 * the serve time, and successful orders pay the service fee with a money pop.
 */
using System;
using System.Linq;
using Core;
using Cinemachine;
using Config;
using GameCode.AI;
using UnityEngine;

namespace GameCode
{
    public class RoomMuseum : Room
    {
        [NonSerialized] private RoomItemStatic[] _sceneItems;

        public override AgentAnimType ParseAnimType(ItemType itemType)
        {
            return AgentAnimType.Visit;
        }

        protected override void Awake()
        {
            base.Awake();
            _sceneItems = GetComponentsInChildren<RoomItemStatic>();
            roomItems = roomItems.Concat(_sceneItems).ToArray();
        }

        public override ItemType[] GetUsableItemTypes()
        {
            return new[] { ItemType.None, ItemType.IntroBoard };
        }

        protected override void OnCreateWorker(Worker worker)
        {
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
