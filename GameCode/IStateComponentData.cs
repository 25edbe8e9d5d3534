namespace GameCode
{
    /// <summary>
    /// 状态切换实体上的组件。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IStateComponentData<T> : IStateData
    {
        /// <summary>
        /// The entity this state component acts on.
        /// </summary>
        T Target { get; set; }
    }
}
