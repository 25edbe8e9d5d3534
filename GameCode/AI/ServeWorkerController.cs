/*
 * Worker controller that does not start orders at once and does not use tick time as the serve
 * time. When work ends, it calls CancelExcludeStatus on the worker thread's order set with Dealing
 * and ServiceShutdown. When an order is served, it completes the order and adds room service
 * money, with a popup at the orderer's leader. BartenderController inherits all of this unchanged.
 */
using Core;

namespace GameCode.AI
{
    public class ServeWorkerController : WorkerController
    {
        public override bool StartOrderImmediately => false;

        public override bool UseTickTimeAsOrderServeTime => false;

        protected override void OnWorkExit()
        {
            workerThread.os.CancelExcludeStatus(OrderStatus.Dealing, OrderCancelType.ServiceShutdown);
        }

        public override void OnServeFinish(Order order)
        {
            // The order is completed before the money is added, and the orderer is read from the
            // order afterwards.
            order.Complete();
            var orderer = order.orderer;
            //--增加Money
            Singleton<HotelManager>.instance.AddMoneyWithPop(Room.GetRoomServiceMoneyGain(), orderer.Leader.gameObject, false);
        }
    }

    public class BartenderController : ServeWorkerController
    {
    }
}
