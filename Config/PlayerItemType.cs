namespace Config
{
    /// <summary>
    /// 其他类型不要占用 特别是 >10万
    /// 道具类型 [100000,199999]
    /// </summary>
    public enum PlayerItemType
    {
        /// <summary>
        /// 金币
        /// </summary>
        Coin = 1,
        /// <summary>
        /// 钻石
        /// </summary>
        Gems,
        /// <summary>
        /// 美元
        /// </summary>
        Dollar,

        /// <summary>
        /// 经理
        /// </summary>
        Manager = 5,
        #region 道具类型
        /// <summary>
        /// Bag items must lie in this inclusive range, used as range bounds rather than real items.
        /// </summary>
        BagItemBegin = 100000,
        /// <summary>
        /// IQ强化道具
        /// </summary>
        TrainImprover = 100011,

        PetFood = 100021,

        BagItemEnd = 199999,
        #endregion

        /// <summary>
        /// 背包物品: a bag item found by its id (see IsBagItemType).
        /// </summary>
        Baggage = 0,
    }
}
