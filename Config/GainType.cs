namespace Config
{
    /// <summary>
    /// Starts at 1; members after it are numbered in order.
    /// </summary>
    public enum GainType
    {
        /// <summary>
        /// 金币
        /// </summary>
        Money = 1,
        /// <summary>
        /// 效果时间
        /// </summary>
        Time,
        /// <summary>
        /// 体力
        /// </summary>
        Power,
        /// <summary>
        /// 入住金额门票
        /// </summary>
        TicketMoney,
        /// <summary>
        /// 入住时间门票
        /// </summary>
        TicketTime,
    }
}
