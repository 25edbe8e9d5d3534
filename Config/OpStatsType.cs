namespace Config
{
    /// <summary>
    /// Each stat maps to one skill in ConfigSkill.StatsType2SkillType.
    /// </summary>
    public enum OpStatsType
    {
        /// <summary>
        /// 财务
        /// </summary>
        Finance = 1,
        /// <summary>
        /// IQ
        /// </summary>
        Iq,
        /// <summary>
        /// 效率
        /// </summary>
        Efficiency,
        /// <summary>
        /// 谋略
        /// </summary>
        Strategy,
        /// <summary>
        /// 管理
        /// </summary>
        Manage,
    }
}
