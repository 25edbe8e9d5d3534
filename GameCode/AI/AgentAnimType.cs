namespace GameCode.AI
{
    /// <summary>
    /// Values are explicit and not contiguous, so new members need their own fixed numbers.
    /// </summary>
    public enum  AgentAnimType
    {
        Idle = 0,
        Walk = 1,
        Work = 2,
        Eat = 3,
        Sleep = 4, // 睡觉
        Shit = 5, // 拉屎
        Shower = 6, //洗澡
        Wash = 7, // 洗
        Spring = 9, //泡温泉
        Play = 10, // 游玩
        Visit = 11, // 参观
        Clean = 701, // 收纳
    }
}
