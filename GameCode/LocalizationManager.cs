/*
 * Loads two Unity Localization string tables, UI strings and exception texts, into in-memory
 * dictionaries and answers lookups from them. Preload is an iterator, so no load starts until it
 * is enumerated. A cache is filled only when its table load succeeds. A lookup returns the
 * localized value, or the key itself after logging when the key is missing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using System;
using Core;
using Object = UnityEngine.Object;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace GameCode
{
    public static class LocalizationManager {

        private static readonly LocalizationCache ExceptionCache =new LocalizationCache(); 
        private static readonly LocalizationCache StringCache =new LocalizationCache(); 

        public class LocalizationCache {
            private Dictionary <string,StringTableEntry> _table;
            private bool IsLoaded=> _table != null;

            public AsyncOperationHandle<StringTable> Preload(string tableName) {
                if (IsLoaded) {
                    return default;
                }
                // The dictionary is created before the load, so a second Preload returns a default
                // handle even while the first load is in flight.
                _table = new Dictionary<string, StringTableEntry>();
                var op=  LocalizationSettings.StringDatabase.GetTableAsync(tableName);

                Tools.OnSuccess(op, table => {
                    foreach (var entry in table.SharedData.Entries) {
                        // Stores each table entry rather than its text, so LocalizedValue is read
                        // at lookup time.
                        _table[entry.Key] = table.GetEntryFromReference(entry.Key);
                    }
                });
                return op;
            }

            public string Get(string key) {
                if (!_table.TryGetValue(key,out var value)) {
                    Dbg.ErrorT(this, "StringNotFound:" + key);
                    // A missing key logs and falls back to the key text: Get("Day") returns "Day"
                    // when the table lacks it.
                    return key;
                }
                return value.LocalizedValue;
            }
        }
        
        /// <summary>
        /// Yields one handle per table, or a default handle for a cache that is already loaded.
        /// </summary>
        public static IEnumerable<AsyncOperationHandle> Preload() {
            yield return StringCache.Preload("UIString");
            yield return ExceptionCache.Preload("Exception");
        }

        /// <summary>
        /// With no key a plain HException is built; otherwise the exception table supplies the
        /// description, and the key is passed alongside it.
        /// </summary>
        public static HException NewException(string key=null) {
            if (key == null) {
                return new HException();
            }
            var description = ExceptionCache.Get(key);
            if (description == null) {
                return new HException(key,key,false);
            }
            return new HException(description,key);
        }

        public static string GetString(string key) {
            return StringCache.Get(key);
        }

        public static string Day => GetString("Day");

        public static string Hour => GetString("Hour");

        public static string Minute => GetString("Minute");

        public static string Second => GetString("Second");
    }
}
