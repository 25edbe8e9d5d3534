/*
 * Identifiers of the tutorial guides; each value is its constant name prefixed with Guide_.
 */
namespace GameCode
{
    public static class GuideId
    {
        public const string Novice = "Guide_Novice";
        public const string Operator = "Guide_Operator";
        public const string Toy = "Guide_Toy";
        public const string Sponsor = "Guide_Sponsor";
        public const string Pet = "Guide_Pet";
        public const string Spring = "Guide_Spring";
        public const string Parking = "Guide_Parking";
    }
}
