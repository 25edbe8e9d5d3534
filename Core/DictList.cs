/*
 * Keeps values in a list for ordered iteration and in a dictionary keyed by each value's DictKey
 * for lookup. Each method that changes the contents updates both collections. The int-keyed
 * subclass only fixes the key type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Core
{
    [Serializable]
    /// <inheritdoc cref="DictList{TKey, TValue}" />
    public class DictList<TValue> : DictList<int, TValue> where TValue : IDictListEntry<int>
    {
        /// <inheritdoc cref="DictList{TKey, TValue}.DictList(System.Int32)" />
        public DictList(int count) : base(count)
        {
        }

        /// <inheritdoc cref="DictList{TKey, TValue}.DictList(System.Collections.Generic.IList{TValue})" />
        public DictList(IList<TValue> list) : base(list)
        {
        }
    }

    [Serializable]
    /// <summary>
    /// Dictionary With List
    /// </summary>
    public class DictList<TKey, TValue> : IEnumerable<TValue> where TValue : IDictListEntry<TKey>
    {
        /// <summary> Indexer by arrange </summary>
        public readonly List<TValue> list;

        /// <summary> Cache Dict </summary>
        private readonly Dictionary<TKey, TValue> _dict;

        /// <summary>
        /// Capacity
        /// </summary>
        /// <param name="count">Capacity</param>
        public DictList(int count)
        {
            list = new List<TValue>(count);
            _dict = new Dictionary<TKey, TValue>(count);
        }

        /// <summary>
        /// Init by array
        /// </summary>
        public DictList(IList<TValue> list) : this(list.Count)
        {
            foreach (TValue entry in list)
            {
                // Goes through Add, so duplicate keys in the input throw just as a later Add
                // would.
                Add(entry);
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public void UnionWith(TValue entry)
        {
            // Checks membership in the list by value equality, not by key, so a different value
            // with a key already present still reaches Add.
            if (list.Contains(entry)) return;
            Add(entry);
        }

        public TValue Find(TKey key)
        {
            // A missing key yields default for TValue instead of throwing.
            _dict.TryGetValue(key, out TValue entry);
            return entry;
        }

        public void Add(TValue entry)
        {
            list.Add(entry);
            // Dictionary.Add throws when the key is already present.
            _dict.Add(entry.DictKey, entry);
        }

        public void Remove(TValue entry)
        {
            // Removes by key from the dictionary and by equality from the list.
            _dict.Remove(entry.DictKey);
            list.Remove(entry);
        }

        public void Clear()
        {
            list.Clear();
            _dict.Clear();
        }
    }
}
