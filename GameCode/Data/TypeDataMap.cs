/*
 * Two enum lookups, each built on first access. TypeDataMap maps each TKey value to the class
 * named "<member name>Data", matched ignoring case, among TData and its subclasses in TData's
 * assembly, and falls back to TData when none matches. EnumMap maps each enum value to its member
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GameCode.Data
{
    /// <summary>
    /// Enum-Type TypeDataMap
    /// Enum对应的Type
    /// </summary>
    public class TypeDataMap<TKey, TData> where TKey : Enum
    {
        private Dictionary<int, Type> _types;

        private Dictionary<int, Type> Types
        {
            get
            {
                if (_types == null)
                {
                    InitTypes();
                }

                return _types;
            }
        }
        private void InitTypes()
        {
            _types = new Dictionary<int, System.Type>();
            System.Type rdt = typeof(TData);
            System.Type[] types = Assembly.GetAssembly(rdt)
                .GetTypes()
                .Where(t => t == rdt || t.IsSubclassOf(rdt)).ToArray();
            foreach (var obj in typeof(TKey).GetEnumValues())
            {
                var key = (TKey)obj;
                // For a member Foo this looks for a type named "FooData", "foodata" and so on.
                var typeName = key + "Data";
                // When several candidates match, the first one GetTypes returns wins.
                System.Type dataType = types.FirstOrDefault(rt => rt.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase));
                if (dataType == null)
                {
                    dataType = rdt;
                }

                // Unboxing the enum straight to int needs TKey to have int as its underlying type.
                // With the fallback, several keys can map to TData.
                _types[(int)obj] = dataType;
            }
        }

        public Type GetType(int key)
        {
            if (Types.TryGetValue(key, out var v))
                return v;
            // Keys outside the enum's values throw instead of returning null.
            throw new Exception($"TypeNotFound:{key}");
        }

        public int GetKey(Type type)
        {
            // Linear search. A type shared by several keys, such as the TData fallback, returns
            // whichever key the dictionary yields first, and an unmapped type gives -1.
            foreach (KeyValuePair<int, Type> pair in Types)
            {
                if (pair.Value == type)
                {
                    return pair.Key;
                }
            }

            return -1;
        }
    }

    public class EnumMap<TKey> where TKey : Enum
    {
        private Dictionary<int, string> _values;

        private Dictionary<int, string> Values
        {
            get
            {
                if (_values == null)
                {
                    InitTypes();
                }

                return _values;
            }
        }
        private void InitTypes()
        {
            _values = new Dictionary<int, string>();
            var type = typeof(TKey);
            string[] names = type.GetEnumNames();
            var values = type.GetEnumValues();
            // The names and values arrays are parallel. A value with two names keeps the later
            // name.
            for (int i = 0; i < names.Length; i++)
            {
                _values[(int)values.GetValue(i)] = names[i];
            }
        }

        public string GetName(int key)
        {
            // A value that is not defined in the enum throws KeyNotFoundException.
            return Values[key];
        }
    }
}
