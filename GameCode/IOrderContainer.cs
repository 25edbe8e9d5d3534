/*
 * Holds orders; an order can be removed or report a state change.
 */
namespace GameCode
{
    public interface IOrderContainer
    {
        void RemoveOrder(Order order);
        void _OnOrderStateChange(Order order);
    }
}
