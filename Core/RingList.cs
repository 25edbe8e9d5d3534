/*
 * Fixed-size circular buffer that tracks only the most recently written slot in indexer, with -1
 * meaning empty. Enqueue advances indexer and overwrites that slot, wrapping to 0 past the end.
 * Dequeue returns the current slot and steps indexer back, wrapping to the last slot, so reads run
 * newest first. Dequeue never sets indexer back to -1, so only Clear makes Empty true again.
 */
using System.Collections;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// 类似队列的容器，依次循环
    /// </summary>
    public class RingList<T> : IEnumerable<T>
    {
        public int indexer;
        public T[] contents;

        public RingList(int count)
        {
            indexer = -1;
            contents = new T[count];
        }

        public T this[int key]
        {
            get => Get(key);
            set => Set(key, value);
        }

        /// <summary>
        /// if Empty indexer less then zero
        /// </summary>
        public bool Empty() => indexer < 0;

        public void Enqueue(T entry)
        {
            if (Empty())
            {
                indexer = 0;
            }
            else
            {
                indexer++;
                indexer = Index(indexer);
            }

            contents[indexer] = entry;
        }

        public T Dequeue()
        {
            if (Empty())
            {
                return default;
            }

            T result = Get(indexer);
            // The slot keeps its value; only indexer moves back, wrapping from 0 to the last slot.
            int oldIndexer = indexer--;
            indexer = Index(indexer);
            return result;
        }

        public bool Inside(int index) => index >= 0 && index < contents.Length;

        /// <summary>
        /// Clamps rather than taking a modulo: any index past the end maps to 0 and any negative
        /// index to the last slot. For length 4, 5 gives 0 and -3 gives 3.
        /// </summary>
        public int Index(int index)
        {
            if (index >= contents.Length)
                index = 0;
            if (index < 0)
                index = contents.Length - 1;
            return index;
        }

        public T GetCurrent()
        {
            if (Empty())
                return default;
            return Get(indexer);
        }

        public T Get(int index)
        {
            return !Inside(index) ? default : contents[index];
        }

        public void Set(int index, T entry)
        {
            if (Inside(index))
                contents[index] = entry;
        }

        /// <summary>
        /// Advances index by step using Index's wrapping and reports whether it landed on target.
        /// An empty list yields default and true, so a loop driven by this stops at once.
        /// </summary>
        public bool MoveNext(ref int index, int step, out T entry, int target)
        {
            if (Empty())
            {
                entry = default;
                return true;
            }

            index += step;
            index = Index(index);
            entry = contents[index];
            return index == target;
        }

        /// <summary>
        /// left and right are the slots beside indexer; on an empty list they come from -2 and 0,
        /// giving the last slot and slot 0.
        /// </summary>
        public int left => Index(indexer - 1);

        public int right => Index(indexer + 1);

        public void Clear()
        {
            for (int i = 0; i < contents.Length; i++)
            {
                contents[i] = default;
            }

            indexer = -1;
        }

        public static implicit operator bool(RingList<T> entry) => !entry.Empty();

        public IEnumerator<T> GetEnumerator()
        {
            // Yields exactly one element, taken by Dequeue, so each enumeration moves indexer back
            // by one.
            yield return Dequeue();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
