/*
 * Pairs an integer power cost with an integer power supply.
 */
namespace GameCode.Data
{
    public struct PowerData
    {
        public int cost;
        public int supply;
    }
}
