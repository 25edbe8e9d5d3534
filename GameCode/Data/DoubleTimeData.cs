/*
 * Holds the earnings multiplier, the time each grant adds, and the cap.
 */
namespace GameCode.Data
{
    public struct DoubleTimeData
    {
        public int times;
        
        public float addTime;
        public float maxTime;

        public float MaxHour => maxTime / 60f;
    }
}
