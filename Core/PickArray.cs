/*
 * Returns an element from array according to type: always the first one, each one in turn with
 * wraparound, or a uniformly random one. PickArrayString is a non-generic subclass fixed to
 * strings.
 */
using System;

namespace Core
{
    [Serializable]
    public class PickArrayString : PickArray<string> { }
    
    [Serializable]
    public class PickArray<T>
    {
        public enum PickType
        {
            One,
            Seq,
            Random
        }

        public PickType type;
        public T[] array;

        /// <summary>
        /// Next position for Seq, kept across calls and set back to 0 after the last element.
        /// </summary>
        private int _pickIndex;

        public bool Empty => array == null || array.Length == 0;

        public T Pick()
        {
            switch (type)
            {
                case PickType.One:
                    // An empty array gives default.
                    return array.Length == 0 ? default : array[0];
                case PickType.Seq:
                    int length = array.Length;
                    if (length == 0) return default;
                    // Seq walks the array and wraps: with three items, successive calls return
                    // items 0, 1, 2, 0.
                    var result = array[_pickIndex++];
                    if (_pickIndex >= length)
                    {
                        ResetIndex();
                    }

                    return result;
                case PickType.Random:
                    int r = array.Length;
                    if (r == 0) return default;
                    // The int overload of UnityEngine.Random.Range excludes its maximum, so the
                    // index stays below r.
                    int index = UnityEngine.Random.Range(0, r);
                    return array[index];
                default:
                    return default;
            }
        }

        public void ResetIndex()
        {
            _pickIndex = 0;
        }
    }
}
