/*
 * Wraps arrays in an object with an items field, because JsonUtility handles objects rather than
 * top-level arrays. FromJson therefore expects JSON shaped as an object holding an items array.
 */
using UnityEngine;

namespace Core
{
    public static class JsonHelper
    {
        public static T[] FromJson<T>(string json)
        {
            // Null or empty text gives null instead of being parsed.
            if (string.IsNullOrEmpty(json)) return null;
            Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
            return wrapper.items;
        }

        public static string ToJson<T>(T[] array)
        {
            var wrapper = new Wrapper<T>
            {
                items = array
            };
            return JsonUtility.ToJson(wrapper);
        }

        public static string ToJson<T>(T[] array, bool prettyPrint)
        {
            var wrapper = new Wrapper<T>
            {
                items = array
            };
            return JsonUtility.ToJson(wrapper, prettyPrint);
        }

        [System.Serializable]
        private class Wrapper<T>
        {
            /// <summary>
            /// This field's name is part of the JSON format on both the reading and writing side.
            /// </summary>
            public T[] items;
        }
    }
}
