/*
 * Holds a time both as a timeId and as total seconds, and each setter recomputes the other so the
 * pair stays in step.
 */
namespace GameCode
{
    public struct TimeData
    {
        public int timeId;
        public int second; // 总秒数
        
        public void SetTimeId(int id)
        {
            timeId = id;
            second = timeId.ToSeconds();
        }
        
        public void SetSecond(int value)
        {
            second = value;
            timeId = value.ToTimeId();
        }
        
        public override string ToString()
        {
            return timeId.ToString();
        }
    }
}
