namespace Config
{
    /// <summary>
    /// Starts at 1; values come from config.
    /// </summary>
    public enum QuestCategory
    {
        Free = 1,
        /// <summary>
        /// 主线任务
        /// </summary>
        Main,
    }
}
