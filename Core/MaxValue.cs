/*
 * Pairs a current value with the maximum it returns to on Reset; both start equal.
 */
using System;

namespace Core
{
    [Serializable]
    public class MaxValue<T>
    {
        public T value;
        public T maxValue;

        public MaxValue(T value)
        {
            this.maxValue = this.value = value;
        }

        public void Reset()
        {
            value = maxValue;
        }
    }
    
    [Serializable]
    public class MaxInt : MaxValue<int>
    {
        /// <summary>
        /// Changes the left operand in place and returns it, so a += 5 mutates the shared instance
        /// rather than producing a new one. Nothing here clamps value to maxValue.
        /// </summary>
        public static MaxInt operator +(MaxInt v1, int v2)
        {
            v1.value += v2;
            return v1;
        }

        public static MaxInt operator -(MaxInt v1, int v2)
        {
            v1.value -= v2;
            return v1;
        }

        public MaxInt(int value) : base(value)
        {
        }
    }

}
