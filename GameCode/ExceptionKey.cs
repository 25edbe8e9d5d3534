/*
 * String keys for widely used gameplay errors; each value matches its constant name exactly, so a
 * key can be compared or logged as plain text.
 */
using UnityEngine;

namespace GameCode
{
    /// <summary>玩法类的错误</summary>
    public static class ExceptionKey
    {
        //以下是用处较广泛的错误
        public const string NoMoreGold = "NoMoreGold"; // 没有金钱了
        public const string NextLevelNotFound = "NextLevelNotFound";
        public const string NoMorePower = "NoMorePower"; // 没有电量了
        public const string NoMoreGems = "NoMoreGems"; // 没有钻石了
        public const string ConfigError = "ConfigError"; // 配置错误
        public const string DataError = "DataError"; // 数据错误
    }
}
