// Stand-in for Unity's UnityEngine.Localization.Tables: table and entry references, string tables and asset tables.
using System;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        [SerializeField] private string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName;

        public static implicit operator TableReference(string tableCollectionName)
            => new TableReference { m_TableCollectionName = tableCollectionName };

        public override string ToString() => m_TableCollectionName ?? string.Empty;
    }

    /// <summary>An entry by key, or by key id.</summary>
    [Serializable]
    public struct TableEntryReference
    {
        [SerializeField] private string m_Key;
        [SerializeField] private long m_KeyId;

        public string Key => m_Key;

        public long KeyId => m_KeyId;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };

        public static implicit operator TableEntryReference(long keyId) => new TableEntryReference { m_KeyId = keyId };

        public override string ToString() => m_Key ?? (m_KeyId != 0 ? m_KeyId.ToString() : string.Empty);
    }

    public class SharedTableData : ScriptableObject
    {
        public class SharedTableEntry
        {
            public long Id { get; internal set; }

            public string Key { get; internal set; }
        }

        public List<SharedTableEntry> Entries { get; } = new List<SharedTableEntry>();
    }

    public class StringTableEntry
    {
        public long KeyId { get; internal set; }

        public string Key { get; internal set; }

        public string LocalizedValue { get; internal set; }
    }

    /// <summary>A string table of the one locale; the tables here hold no entries.</summary>
    public class StringTable : ScriptableObject
    {
        private readonly Dictionary<string, StringTableEntry> m_Entries = new Dictionary<string, StringTableEntry>();

        public SharedTableData SharedData { get; private set; }

        internal static StringTable Create(string name)
        {
            var table = CreateInstance<StringTable>();
            table.name = name;
            table.SharedData = CreateInstance<SharedTableData>();
            table.SharedData.name = name + " Shared Data";
            return table;
        }

        /// <summary>The entry of the key (or key id), or null when the table does not hold it.</summary>
        public StringTableEntry GetEntryFromReference(TableEntryReference entryReference)
        {
            // m_Entries is never filled, so this stub always gives null, while Unity's tables hold
            // the project's entries.
            foreach (var entry in m_Entries.Values)
            {
                if (entryReference.Key != null ? entry.Key == entryReference.Key : entry.KeyId == entryReference.KeyId) return entry;
            }
            return null;
        }
    }

    public class AssetTableEntry
    {
        public long KeyId { get; internal set; }

        public string Key { get; internal set; }
    }

    /// <summary>An asset table that holds an entry for every key; the entry's asset is the file its address pattern names.</summary>
    public class AssetTable : ScriptableObject
    {
        private readonly Dictionary<string, AssetTableEntry> m_Entries = new Dictionary<string, AssetTableEntry>();
        private readonly List<AsyncOperationHandle> m_Loads = new List<AsyncOperationHandle>();
        private string m_AddressFormat;

        internal static AssetTable Create(string name, string addressFormat)
        {
            var table = CreateInstance<AssetTable>();
            table.name = name;
            table.m_AddressFormat = addressFormat;
            return table;
        }

        public AssetTableEntry GetEntryFromReference(TableEntryReference entryReference)
        {
            if (entryReference.Key == null)
            {
                foreach (var entry in m_Entries.Values)
                {
                    if (entry.KeyId == entryReference.KeyId) return entry;
                }
                return null;
            }
            if (!m_Entries.TryGetValue(entryReference.Key, out var found))
            {
                // An unknown key gets a new entry here, with KeyId one more than the count (the
                // first key gets 1); Unity gives null for a key the table lacks.
                m_Entries[entryReference.Key] = found = new AssetTableEntry { Key = entryReference.Key, KeyId = m_Entries.Count + 1 };
            }
            return found;
        }

        /// <summary>Loads the entry's asset through Addressables; ReleaseAssets releases every such load.</summary>
        public AsyncOperationHandle<TObject> GetAssetAsync<TObject>(TableEntryReference entryReference) where TObject : Object
        {
            var entry = GetEntryFromReference(entryReference);
            // This stub loads through the address the format makes from the key, so key Foo loads
            // Assets/Configs/Foo.asset, while Unity loads the asset the entry references. Here
            // each call starts a new load, and its handle is kept for ReleaseAssets.
            var handle = entry == null
                ? Addressables.ResourceManager.CreateCompletedOperation<TObject>(null, $"No entry {entryReference} in the asset table '{name}'.")
                : Addressables.LoadAssetAsync<TObject>(string.Format(m_AddressFormat, entry.Key));
            m_Loads.Add(handle);
            return handle;
        }

        public void ReleaseAssets()
        {
            foreach (var handle in m_Loads)
            {
                if (handle.IsValid()) Addressables.Release(handle);
            }
            m_Loads.Clear();
        }
    }
}
