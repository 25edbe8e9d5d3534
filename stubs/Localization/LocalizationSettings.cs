// Stand-in for Unity's UnityEngine.Localization.Settings (LocalizationSettings, the locales, the string and asset databases) and Locale: one locale, en.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public class Locale : ScriptableObject
    {
        internal string m_Code;

        internal static Locale Create(string code, string name)
        {
            var locale = CreateInstance<Locale>();
            locale.m_Code = code;
            locale.name = name;
            return locale;
        }

        public override string ToString() => name;
    }
}

namespace UnityEngine.Localization.Settings
{
    /// <summary>The settings are ready at once; the only locale is English (en).</summary>
    public class LocalizationSettings : ScriptableObject
    {
        private static LocalizationSettings s_Instance;
        private static AsyncOperationHandle<LocalizationSettings> s_Initialization;
        private static LocalesProvider s_Locales;
        private static Locale s_SelectedLocale;
        private static LocalizedStringDatabase s_StringDatabase;
        private static LocalizedAssetDatabase s_AssetDatabase;

        private static LocalizationSettings Instance => s_Instance ??= CreateInstance<LocalizationSettings>();

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
        {
            get
            {
                // The handle is completed at once with the settings, while Unity's operation first
                // loads the locales and any preloaded tables.
                if (!s_Initialization.IsValid()) s_Initialization = new AsyncOperationHandle<LocalizationSettings>(Operation.Completed(Instance, null));
                return s_Initialization;
            }
        }

        public static LocalesProvider AvailableLocales => s_Locales ??= new LocalesProvider();

        public static Locale SelectedLocale
        {
            // When nothing was set, this stub picks en, while Unity asks its startup locale
            // selectors. The setter only stores the value and raises no SelectedLocaleChanged
            // event, unlike Unity.
            get => s_SelectedLocale ??= AvailableLocales.GetLocale("en");
            set => s_SelectedLocale = value;
        }

        public static LocalizedStringDatabase StringDatabase => s_StringDatabase ??= new LocalizedStringDatabase();

        public static LocalizedAssetDatabase AssetDatabase => s_AssetDatabase ??= new LocalizedAssetDatabase();
    }

    public class LocalesProvider
    {
        /// <summary>
        /// English is the only locale, while Unity lists the locales of the project's settings.
        /// </summary>
        private readonly List<Locale> m_Locales = new List<Locale> { Locale.Create("en", "English (en)") };

        /// <summary>The locale of the code, or null when the project has no such locale.</summary>
        public Locale GetLocale(string code) => m_Locales.Find(l => l.m_Code == code);
    }

    /// <summary>String tables by name. No string data ships here, so every table is empty and a lookup answers its key.</summary>
    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, StringTable> m_Tables = new Dictionary<string, StringTable>();

        private StringTable Table(TableReference table)
        {
            var name = table.TableCollectionName ?? string.Empty;
            // Any name, even one no project table has, gets an empty table made on first use;
            // Unity fails the operation for a table that does not exist.
            if (!m_Tables.TryGetValue(name, out var found) || !found) m_Tables[name] = found = StringTable.Create(name);
            return found;
        }

        public AsyncOperationHandle<StringTable> GetTableAsync(TableReference tableReference)
            => new AsyncOperationHandle<StringTable>(Operation.Scheduled(() => Table(tableReference)));

        /// <summary>The entry's localized value, or the key itself when no table holds the entry.</summary>
        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference tableReference, TableEntryReference tableEntryReference)
        {
            return new AsyncOperationHandle<string>(Operation.Scheduled(() =>
            {
                var entry = Table(tableReference).GetEntryFromReference(tableEntryReference);
                // A missing entry gives the key itself here, while Unity by default gives a "No
                // translation found" message.
                return entry != null ? entry.LocalizedValue : tableEntryReference.ToString();
            }));
        }
    }

    /// <summary>Asset tables: "Config" and "Config_&lt;id&gt;", whose keys name Assets/Configs/&lt;key&gt;.asset.</summary>
    public class LocalizedAssetDatabase
    {
        private static readonly Regex s_ConfigTable = new Regex("^Config(_[0-9]+)?$");
        private readonly Dictionary<string, AssetTable> m_Tables = new Dictionary<string, AssetTable>();

        public AsyncOperationHandle<AssetTable> GetTableAsync(TableReference tableReference)
        {
            return new AsyncOperationHandle<AssetTable>(Operation.Scheduled(() =>
            {
                var name = tableReference.TableCollectionName ?? string.Empty;
                if (!s_ConfigTable.IsMatch(name)) throw new Exception($"Could not find an asset table named '{name}'.");
                if (!m_Tables.TryGetValue(name, out var table) || !table) m_Tables[name] = table = AssetTable.Create(name, "Assets/Configs/{0}.asset");
                return table;
            }));
        }
    }
}
