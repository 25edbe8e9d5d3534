// Stand-in for Unity's Random: one shared generator; InitState(seed) makes runs repeatable.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _generator = new System.Random();

        /// <summary>Restarts the shared generator from a seed, so the same calls give the same numbers.</summary>
        public static void InitState(int seed) => _generator = new System.Random(seed);

        /// <summary>A float from 0 to 1, both included.</summary>
        public static float value => (float)(_generator.Next() / (double)(int.MaxValue - 1));

        /// <summary>An int from min included to max excluded (min when they are equal; with min &gt; max, from max excluded to min included).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return _generator.Next(minInclusive, maxExclusive);
            if (minInclusive > maxExclusive) return minInclusive - _generator.Next(0, minInclusive - maxExclusive);
            return minInclusive;
        }

        /// <summary>A float from min to max, both included.</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>A point inside the circle of radius 1, spread evenly over its area.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = _generator.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(value);
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }
    }
}
