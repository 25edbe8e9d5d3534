namespace GameCode
{
    /// <summary>
    /// None means spawning has not started yet.
    /// </summary>
    public enum SpawnStatus
    {
        None,
        /// <summary>
        /// 生成中
        /// </summary>
        Spawning,
        /// <summary>
        /// 已生成
        /// </summary>
        Spawned,
        /// <summary>
        /// 已销毁
        /// </summary>
        Destroyed,
    }
}
