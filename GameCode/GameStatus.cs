using UnityEngine;

namespace GameCode
{
    /// <summary>游戏状态</summary>
    /// <remarks>[重要]数字不允许更改，因为有部分功能服务器要用</remarks>
    public enum GameStatus
    {
        /// <summary>开始</summary>
        Start = 0,

        /// <summary>加载中</summary>
        Loading = 1,

        /// <summary>运行中</summary>
        Run = 2
    }
}
