/*
 * The two sides of an order: the requester, which exposes its GameObject and guest group and is
 * told when its order starts, ends or is cancelled, and the server, which is told when it takes,
 * finishes or loses an order.
 */
using UnityEngine;

namespace GameCode
{
    /// <summary>
    /// 订单申请者
    /// </summary>
    public interface IOrderer
    {
        GameObject gameObject { get; }
        GuestGroup Group { get; }
        void OnOrderStart(Order order);
        void OnOrderEnd(Order order);
        void OnOrderCancel(Order order);
    }
    
    public interface IOrderServer
    {
        /// <summary>
        /// 接单时
        /// </summary>
        void OnServeStart(Order order);

        /// <summary>
        /// 执行结束时
        /// </summary>
        void OnServeEnd(Order order);

        /// <summary>
        /// 执行被取消时
        /// </summary>
        void OnServeCancel(Order order);
    }
}
