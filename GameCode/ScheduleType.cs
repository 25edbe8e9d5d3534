/*
 * Employee schedule events numbered in thousands: going to work, working, leaving, hiring and
 * firing.
 */
namespace GameCode
{
    public enum ScheduleType
    {
        /// <summary>去工作</summary>
        GoToWork = 1000,

        /// <summary>工作中</summary>
        Working = 2000,

        /// <summary>下班</summary>
        GetOffWork = 3000,

        /// <summary>雇佣</summary>
        Hire = 4000,

        /// <summary>解雇</summary>
        Fire = 5000,
    }
}
