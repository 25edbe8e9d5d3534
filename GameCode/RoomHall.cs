/*
 * Front hall that shows the number of free guest rooms on its monitor and check-in results in a
 * bubble. The bubble prefab loads asynchronously in Awake and is placed hidden at the room centre.
 * The count refreshes on build and whenever GuestRoomUpdate is broadcast while the hall is
 * enabled.
 */
using Config;
using Core;
using GameCode.Data;
using GameCode.UI;
using UnityEngine;

namespace GameCode
{
    public class RoomHall : Room
    {
        private AsyncAddressT<AngryBubble> _bubble = null;

        protected override void Awake()
        {
            base.Awake();
            _bubble = new AsyncAddressT<AngryBubble>("Prefab/UI/room_check");
            _bubble.Instantiate(transform, false).OnSuccess(o =>
            {
                o.transform.SetPosVector2(CenterPos);
                o.gameObject.SetActive(false);
            });
        }

        private void OnEnable()
        {
            Telecaster.instance.Register(Msg.GuestRoomUpdate, OnGuestRoomCheck);
        }

        private void OnDisable()
        {
            // The null-conditional covers teardown, when the Telecaster instance may already be
            // gone.
            Telecaster.instance?.UnRegister(Msg.GuestRoomUpdate, OnGuestRoomCheck);
        }

        /// <summary>
        /// Left empty so that the base status handling does not run for the hall.
        /// </summary>
        protected override void OnRoomStatusChange(RoomStatus status, CloseReason reason)
        {
        }

        private void OnGuestRoomCheck(object obj)
        {
            Monitor.SetNumber(HotelData.GuestRoom.CountRoomLeft());
        }

        protected override void OnOrderStateChange(Order order)
        {
            // Only CheckIn orders show a bubble: Success and Rejected each pick their own message
            // key, and other statuses show nothing.
            if (order.status == OrderStatus.Success && order.type == OrderType.CheckIn)
            {
                _bubble.instance.Show("CheckedInOk");
            }

            if (order.status == OrderStatus.Rejected && order.type == OrderType.CheckIn)
            {
                _bubble.instance.Show("GuestRoomFull");
            }
        }

        protected override void OnBuildRoom()
        {
            base.OnBuildRoom();
            OnGuestRoomCheck(null);
        }
    }
}
