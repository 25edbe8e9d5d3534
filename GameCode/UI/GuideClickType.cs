namespace GameCode.UI
{
    /// <summary>
    /// Flags; combine them, for example Button | Toggle = 3.
    /// </summary>
    [System.Flags]
    public enum GuideClickType
    {
        /// <summary>按钮组件</summary>
        Button = 1,
        /// <summary>开关组件</summary>
        Toggle = 2,
        /// <summary>EventTrigger组件</summary>
        EventTrigger = 4,
        /// <summary>单点击</summary>
        PointerClick = 8,
        /// <summary>任意: Button, EventTrigger and PointerClick in turn</summary>
        Any = 16,
    }
}
