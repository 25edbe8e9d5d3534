/*
 * Holds the orders one server is working on, up to maxServeCount, and drives them. PushAnOrder
 * binds the server and queues an order as Holding, and StartServeOrder moves it to Dealing.
 * ServeUpdate, called with the current time, drops dead orders and hands finished ones to
 * server.OnServeEnd. Cancelling goes through Order.Cancel, which reports to the orderer, the
 * server and the room.
 */
using System;
using System.Collections.Generic;

namespace GameCode
{
    public class OrderService
    {
        [Obsolete] public float time;

        public IOrderServer server;
        public readonly List<Order> orderList;
        public int maxServeCount;

        public OrderService(int max)
        {
            maxServeCount = max;
            orderList = new List<Order>(32);
        }

        public bool CanServeMore()
        {
            // With maxServeCount 2 and two orders listed, this returns false; queued Holding
            // orders count as well as Dealing ones.
            return orderList.Count < maxServeCount;
        }

        public void CancelAll(OrderCancelType oct)
        {
            // Iterates a copy because Order.Cancel calls back into its room and may remove entries
            // while the loop runs.
            foreach (var order in orderList.ToArray())
            {
                order.Cancel(oct);
            }

            orderList.Clear();
        }

        public void CancelExcludeStatus(OrderStatus status, OrderCancelType reason)
        {
            foreach (var order in orderList.ToArray())
            {
                // Orders whose status equals the given one are kept; every other order is
                // cancelled.
                if (order.status != status)
                {
                    order.Cancel(reason);
                }
            }
        }

        public void PushAnOrder(Order order)
        {
            // server must be set before OnPush so that later OnStart and Cancel calls reach it.
            order.server = server;
            order.OnPush();
            orderList.Add(order);
        }

        public void StartServeOrder(Order order)
        {
            order.OnStart();
        }

        public void PushThenStart(Order order)
        {
            PushAnOrder(order);
            StartServeOrder(order);
        }

        public void ServeUpdate(float currTime)
        {
            //遍历订单，有结束的订单done掉,无效的订单去掉
            for (var i = 0; i < orderList.Count && i >= 0; i++)
            {
                var order = orderList[i];
                if (order.IsDead())
                {
                    // RemoveAt(i--) steps back so the element shifted into slot i is checked next.
                    // Removing A from [A,B] at i 0 makes i -1, the loop increments it to 0 and
                    // reads B. Dead orders are removed here with no callback.
                    orderList.RemoveAt(i--);
                }
                else if (order.IsServeEnd(currTime))
                {
                    // Finished orders are reported to the server before removal; their status is
                    // not changed here.
                    server.OnServeEnd(order);
                    orderList.RemoveAt(i--);
                }
            }
        }

        public void RemoveOrder(Order order)
        {
            orderList.Remove(order);
        }


        public Order FindHoldingOrder(IOrderer orderer)
        {
            foreach (var order in orderList)
            {
                // Matches the first Holding order whose orderer group contains the given member,
                // not only its leader.
                if (order.status == OrderStatus.Holding && order.orderer.HasOrderer(orderer))
                {
                    return order;
                }
            }

            return null;
        }

        public bool IsFree()
        {
            return orderList.Count <= 0;
        }
    }
}
