namespace Config
{
    /// <summary>
    /// Starts at 1; members follow in sequence.
    /// </summary>
    public enum OperatorType
    {
        /// <summary>
        /// 标准
        /// </summary>
        Standard = 1,
        /// <summary>
        /// 特种
        /// </summary>
        Special,
        /// <summary>
        /// 虚拟员工
        /// </summary>
        Dummy,
    }
}
