/*
 * Names of localization string tables, one per area such as config, UI screens, mini games and
 * exceptions.
 */
namespace GameCode
{
    public static class LocalizedTableName
    {
        /// <summary>
        /// Constant names and values differ: every other constant ending in Table maps to its name
        /// without that suffix, and only this one keeps it.
        /// </summary>
        public const string BuiltInTable = "BuiltInTable";
        public const string ConfigTable = "Config";
        public const string UIStringTable = "UIString";
        public const string UIRoomTable = "UIRoom";
        public const string UISdkTable = "UISdk";
        public const string UIOperatorTable = "UIOperator";
        public const string UIOfflineTable = "UIOffline";
        public const string UIMainTable = "UIMain";
        public const string UIQuestTable = "UIQuest";
        public const string MiniGameTable = "MiniGame";
        public const string ExceptionTable = "Exception";
    }
}
