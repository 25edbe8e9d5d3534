/*
 * Why an order was cancelled: the service stopped, the request expired, or the requester aborted.
 */
namespace GameCode
{
    public enum OrderCancelType
    {
        /// <summary>服务中断</summary>
        ServiceShutdown = 1,

        /// <summary>申请过期</summary>
        Timeout = 2,

        /// <summary>申请者中断</summary>
        OrdererAbort = 3,
    }
}
