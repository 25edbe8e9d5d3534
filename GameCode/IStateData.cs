namespace GameCode
{
    /// <summary>
    /// A named state with enter and exit hooks.
    /// </summary>
    public interface IStateData
    {
        string StateName { get; set; }

        /// <summary>
        /// 检测状态的深层上下文环境。
        /// <example>public override bool IsState(string name) => base.IsState(name) || _renderers[currentStyle].IsState(name);</example>
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool IsState(string name);

        void _StateEnter();

        void _StateExit();
    }
}
