namespace Config
{
    /// <summary>
    /// Numbered from 1; ConfigSkill matches rows by this value.
    /// </summary>
    public enum SkillType
    {
        /// <summary>
        /// 金币加成
        /// </summary>
        CoinBonus = 1,
        /// <summary>
        /// 服务时间缩短
        /// </summary>
        ServiceTimeReduce,
        /// <summary>
        /// 工资缩减
        /// </summary>
        SalaryReduce,
        /// <summary>
        /// 道具升级费用缩减
        /// </summary>
        ItemLevelCostReduce,
        /// <summary>
        /// 跳过赞助
        /// </summary>
        SkipSponsorAd,
        /// <summary>
        /// 双倍收入
        /// </summary>
        DoubleEarn,
        /// <summary>
        /// 增加离线时间
        /// </summary>
        AddOfflineTime,
        /// <summary>
        /// 员工培训时间缩短
        /// </summary>
        TrainingTimeReduce,
    }
}
