/*
 * Describes one open request: the screen name, an optional asset address, and callbacks for after
 * the open and for the end of the request.
 */
namespace GameCode.UI
{
    using System;

    public struct UIOpenData
    {
        public string name;
        public string address;
        public Action<UIMetadata> afterOpen;
        public Action onEnd;

        /// <summary>
        /// 配置表地址优先
        /// </summary>
        public string Address => !string.IsNullOrEmpty(address) ? address : name;
    }
}
