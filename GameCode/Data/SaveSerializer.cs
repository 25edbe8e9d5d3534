/*
 * Converts save data to and from indented JSON through one shared Json.NET serializer.
 * SaveContractResolver decides which members of each type are saved and in what order, and
 * attaches a converter to reactive types. ReactivePropertyConverter writes a reactive property as
 * its bare value, and ReactiveCollectionConverter writes a reactive collection as a plain array.
 * When loading, both converters refill the instance the member already holds instead of replacing
 * it. FromJson builds a new object, Populate fills an existing one, and Parse plus the token
 * overload of FromJson let a caller inspect the raw JSON before converting it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UniRx;

namespace GameCode
{
    /// <summary>
    /// JSON of the save files. What is saved follows the EasySave attributes the data classes
    /// carry: public fields and fields or properties marked [ES3Serializable] are saved; members
    /// marked [NonSerialized], [ES3NonSerializable] or [ES3Ignore], other private fields and
    /// unmarked properties are not. Reactive properties and collections are saved by value.
    /// </summary>
    internal static class SaveSerializer
    {
        /// <summary>
        /// Static and shared, so every call uses the same resolver, whose per-type contracts are
        /// built once and then reused.
        /// </summary>
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new SaveContractResolver(),
            // A loaded member replaces what the constructor put there, so lists are never
            // appended to.
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            // Strings stay strings; a DateTime member still reads its saved string.
            DateParseHandling = DateParseHandling.None,
            Formatting = Formatting.Indented,
        });

        public static string ToJson(object value)
        {
            using var writer = new StringWriter(CultureInfo.InvariantCulture);
            Serializer.Serialize(writer, value);
            return writer.ToString();
        }

        public static object FromJson(string json, Type type)
        {
            // Creates a new instance of type; the constructor's values remain only for members the
            // JSON lacks.
            using var reader = new JsonTextReader(new StringReader(json));
            return Serializer.Deserialize(reader, type);
        }

        /// <summary>
        /// Fills target itself, so references other code holds to target and its reactive members
        /// stay valid.
        /// </summary>
        public static void Populate(string json, object target)
        {
            using var reader = new JsonTextReader(new StringReader(json));
            Serializer.Populate(reader, target);
        }

        public static JObject Parse(string json)
        {
            // DateParseHandling is set on the reader because JObject.Load does not read the shared
            // serializer's settings.
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JObject.Load(reader);
        }

        public static object FromJson(JToken token, Type type)
        {
            // Passing Serializer gives the token the same resolver and converters as the string
            // overload.
            return token.ToObject(type, Serializer);
        }
    }

    internal class SaveContractResolver : DefaultContractResolver
    {
        private const BindingFlags DeclaredMembers =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly ReactivePropertyConverter PropertyConverter = new ReactivePropertyConverter();
        private static readonly ReactiveCollectionConverter CollectionConverter = new ReactiveCollectionConverter();

        protected override JsonContract CreateContract(Type objectType)
        {
            // A converter set on the contract applies wherever the type appears: as a member, a
            // list entry or the root.
            var contract = base.CreateContract(objectType);
            if (PropertyConverter.CanConvert(objectType))
            {
                contract.Converter = PropertyConverter;
            }
            else if (CollectionConverter.CanConvert(objectType))
            {
                contract.Converter = CollectionConverter;
            }

            return contract;
        }

        /// <summary>
        /// Saved members of the type and its bases, base members first; a name declared in a
        /// derived type hides the same name in its bases.
        /// </summary>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var levels = new List<List<MemberInfo>>();
            var names = new HashSet<string>();
            // Walks from the type up through its bases and stops before object; for B deriving
            // from A, the levels come out as [B, A].
            for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                var level = new List<MemberInfo>();
                foreach (var field in type.GetFields(DeclaredMembers))
                {
                    // A name is claimed only by a saved member, so an unsaved derived member does
                    // not hide a saved base member of the same name.
                    if (IsSaved(field) && names.Add(field.Name))
                        level.Add(field);
                }

                foreach (var property in type.GetProperties(DeclaredMembers))
                {
                    if (IsSaved(property) && names.Add(property.Name))
                        level.Add(property);
                }

                levels.Add(level);
            }

            // Reversing [B, A] to [A, B] writes base members ahead of derived ones in the JSON.
            levels.Reverse();
            return levels.SelectMany(level => level).ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Marked private members are saved too, so every chosen member is read and written
            // by reflection whatever its access.
            property.Readable = true;
            // Readonly fields and properties with no setter at all are still written but never set
            // on load; a property with a private setter is set.
            property.Writable = member is FieldInfo field
                ? !field.IsInitOnly
                : ((PropertyInfo)member).GetSetMethod(true) != null;
            return property;
        }

        private static bool IsSaved(FieldInfo field)
        {
            // Constants are skipped, and [NonSerialized] excludes a field even when it is public.
            if (field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false) || IsSkipped(field))
                return false;

            return field.IsPublic || field.IsDefined(typeof(ES3SerializableAttribute), false);
        }

        private static bool IsSaved(PropertyInfo property)
        {
            // A property is saved only when it is explicitly marked, whatever its access, and it
            // needs a getter and no index parameters.
            return property.GetIndexParameters().Length == 0
                   && property.GetGetMethod(true) != null
                   && !IsSkipped(property)
                   && property.IsDefined(typeof(ES3SerializableAttribute), false);
        }

        private static bool IsSkipped(MemberInfo member)
        {
            return member.IsDefined(typeof(ES3NonSerializableAttribute), false)
                   || member.IsDefined(typeof(ES3IgnoreAttribute), false);
        }
    }

    /// <summary>
    /// A ReactiveProperty (IntReactiveProperty, …) as its Value. Loading sets the Value of the
    /// instance the member already holds, so subscriptions made by the constructor stay.
    /// </summary>
    internal class ReactivePropertyConverter : JsonConverter
    {
        /// <summary>
        /// Walks the base chain, so a subclass such as IntReactiveProperty resolves to the argument
        /// of its ReactiveProperty&lt;int&gt; base.
        /// </summary>
        private static Type ValueType(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ReactiveProperty<>))
                    return t.GetGenericArguments()[0];
            }

            return null;
        }

        private static PropertyInfo ValueProperty(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                // Checking one level at a time returns the most derived public, writable Value.
                var property = t.GetProperty("Value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (property != null && property.CanWrite)
                    return property;
            }

            throw new Exception("ReactivePropertyValueNotFound:" + type);
        }

        public override bool CanConvert(Type objectType)
        {
            return ValueType(objectType) != null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Serializes with the value type as declared, so the converter writes what Value holds
            // rather than the reactive wrapper.
            serializer.Serialize(writer, ValueProperty(value.GetType()).GetValue(value), ValueType(value.GetType()));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null leaves the member's current instance in place (null if it had none).
            if (reader.TokenType == JsonToken.Null)
                return existingValue;

            var value = serializer.Deserialize(reader, ValueType(objectType));
            // When the member was null, a new instance is made; this needs a parameterless
            // constructor.
            var property = existingValue ?? Activator.CreateInstance(objectType);
            ValueProperty(objectType).SetValue(property, value);
            return property;
        }
    }

    /// <summary>
    /// A ReactiveCollection (and ReactiveDataCollection) as an array of its entries. Loading
    /// refills the instance the member already holds.
    /// </summary>
    internal class ReactiveCollectionConverter : JsonConverter
    {
        private static Type EntryType(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ReactiveCollection<>))
                    return t.GetGenericArguments()[0];
            }

            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return EntryType(objectType) != null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            // Each entry goes through the serializer, so entries that are reactive or data classes
            // follow the same rules.
            foreach (var entry in (IEnumerable)value)
            {
                serializer.Serialize(writer, entry);
            }

            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return existingValue;

            // Entries are read into a List of the entry type first, and the target is only touched
            // once reading has succeeded.
            var entries = (IList)serializer.Deserialize(reader, typeof(List<>).MakeGenericType(EntryType(objectType)));
            var collection = (IList)(existingValue ?? Activator.CreateInstance(objectType));
            // Clear before Add, so the loaded entries replace the old ones rather than appending
            // to them.
            collection.Clear();
            foreach (var entry in entries)
            {
                collection.Add(entry);
            }

            return collection;
        }
    }
}
