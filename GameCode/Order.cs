/*
 * Models one service order through its status lifecycle. OnPush marks it Holding while queued, and
 * OnStart marks it Dealing and stamps serveStartTime. Complete, Fail or Cancel end it as Success,
 * Rejected or Canceled. Each transition writes the status first and then notifies the orderer
 * group and the room, so handlers already see the new status. The ending calls also remove the
 * order from room, so orderer and room must be set before any of them. IsDead and IsServeEnd let a
 * polling owner decide when to drop or finish an order.
 */
using System;
using UnityEngine;

namespace GameCode
{
    public class Order
    {
        public readonly int id; //ID是唯一不可变的，其他属性可改

        public Order()
        {
            // The id is the hash of a fresh Guid, fixed at construction; it is an int, not the
            // Guid itself.
            id = Guid.NewGuid().GetHashCode();
        }

        public IOrderContainer room; //订单所在的容器
        public Orderer orderer; //订单的发起人
        public IOrderServer server; //订单将由谁服务
        public OrderType type; //订单类型
        public bool group; // 订单是否代表同行一起下单
        public float orderStartTime; //订单开始发起的时间
        public OrderStatus status; //订单状态

        public string message; //订单消息

        public OrderCancelType cancelReason; //订单取消原因

        public override string ToString()
        {
            return
                $"Id:{id.ToString()},在:{room},类型:{type},发起人:{orderer},接收:{server?.GetType()},状态:{status}";
        }

        public bool IsValid()
        {
            return status == OrderStatus.Idle;
        }

        const float ExpireTime = 12000f; //订单从发起一直有效的时间，12000秒象征一直有效
        /// <summary>
        /// Compares elapsed TimeSystem.totalTime strictly: with orderStartTime 100, the order
        /// counts as expired only once totalTime exceeds 12100.
        /// </summary>
        public bool IsExpired => TimeSystem.totalTime - orderStartTime > ExpireTime;
        public float serveStartTime; //订单开始服务的时间

        public bool IsCompleted()
        {
            return status == OrderStatus.Rejected || status == OrderStatus.Success || status == OrderStatus.Canceled;
        }

        public void Complete()
        {
            status = OrderStatus.Success;
            this.orderer.OnOrderEnd(this);
            room._OnOrderStateChange(this);
            room.RemoveOrder(this);
        }

        public void Fail()
        {
            status = OrderStatus.Rejected;
            this.orderer.OnOrderEnd(this);
            room._OnOrderStateChange(this);
            room.RemoveOrder(this);
        }

        public void Cancel(OrderCancelType oct)
        {
            status = OrderStatus.Canceled;
            cancelReason = oct;
            this.orderer.OnOrderCancel(this);
            // Only cancellation notifies the server; Complete and Fail do not. The reason is
            // recorded before any callback runs.
            server?.OnServeCancel(this);
            room._OnOrderStateChange(this);
            room.RemoveOrder(this);
        }

        //服务器开始服务
        public void OnStart()
        {
            serveStartTime = TimeSystem.totalTime;
            status = OrderStatus.Dealing;
            this.orderer.OnOrderStart(this);
            server?.OnServeStart(this);
            room._OnOrderStateChange(this);
        }

        //订单被置为挂起的时候，说明在排队，还未开始服务
        public void OnPush()
        {
            status = OrderStatus.Holding;
            room._OnOrderStateChange(this);
        }

        public bool IsDead()
        {
            // Finished or expired orders are dead whatever the orderer. A missing orderer, or a
            // group that is empty or has a destroyed member, also kills an order that is still
            // open.
            if (IsCompleted())
            {
                return true;
            }

            if (IsExpired)
            {
                return true;
            }

            if (orderer == null)
            {
                return true;
            }

            if (orderer.IsDead())
            {
                return true;
            }

            return false;
        }

        public float timeLength; //订单服务时间

        public bool IsServeEnd(float time)
        {
            // True only while Dealing: with serveStartTime 10 and timeLength 5, any time of 15 or
            // later ends the service.
            return status == OrderStatus.Dealing && time - serveStartTime >= timeLength;
        }
    }
}
