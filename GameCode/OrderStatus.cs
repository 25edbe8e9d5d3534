/*
 * Order states: pending, being handled, waiting, or ended by rejection, cancellation or success;
 * Holding has the highest value, though it is not an end state.
 */
namespace GameCode
{
    public enum OrderStatus
    {
        /// <summary>挂起</summary>
        Idle = 0,

        /// <summary>处理中</summary>
        Dealing = 1,

        /// <summary>已拒绝</summary>
        Rejected = 2,

        /// <summary>中断</summary>
        Canceled = 3,

        /// <summary>处理成功</summary>
        Success = 4,

        /// <summary>等待</summary>
        Holding = 5,
    }
}
