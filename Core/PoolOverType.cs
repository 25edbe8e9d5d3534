/*
 * An enum of three pool options: Overflow, Cycle and Truncate.
 */
namespace Core
{
    public enum PoolOverType
    {
        Overflow,
        Cycle,
        Truncate
    }
}
