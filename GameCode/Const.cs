/*
 * Groups fixed int and float values into nested static classes, so callers write Const.Int.Eight;
 * each constant's name spells out its own value.
 */
namespace GameCode
{
    /// <summary>
    /// Named numbers for capacities and small offsets.
    /// </summary>
    public static class Const
    {
        public static class Int
        {
            public const int Zero = 0;
            public const int One = 1;
            public const int Eight = 8;
            public const int Sixteen = 16;
            public const int ThirtyTwo = 32;
        }

        public static class Float
        {
            public const float Four = 4f;
        }
    }
}
