/*
 * A request to close a UI by name, optionally destroying it, with a callback after closing.
 */
using System;

namespace GameCode.UI
{
    /// <summary>关闭界面参数</summary>
    public struct UICloseData
    {
        public string name;
        public bool destroy;
        /// <summary>关闭后回调</summary>
        public Action onClosed;
    }
}
