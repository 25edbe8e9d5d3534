/*
 * Game or hotel environment state, using the explicit values 0 and 1.
 */
using System;
using UnityEngine;

namespace GameCode
{
    /// <summary>游戏环境状态</summary>
    /// <remarks>[重要]数字不允许更改，因为有部分功能服务器要用</remarks>
    public enum Environment
    {
        /// <summary>游戏中</summary>
        Game = 0,
        Hotel = 1,
    }
}
