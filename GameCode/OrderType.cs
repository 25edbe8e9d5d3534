/*
 * Order kinds, numbered from 101: check in, check out, or ordinary service.
 */
namespace GameCode
{
    public enum OrderType
    {
        /// <summary>入住</summary>
        CheckIn = 101,

        /// <summary>退房</summary>
        CheckOut = 102,

        /// <summary>普通服务</summary>
        Common = 103
    }
}
