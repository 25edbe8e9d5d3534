/*
 * Resource names of visual effects, kept as constants so callers share one spelling.
 */
namespace GameCode
{
    public static class FxName
    {
        public const string ActionSmoke = "act_smoke";
        public const string WaterSmoke = "water_smoke";
        public const string Click = "click";
        public const string Great = "great";
        public const string Bloom01 = "bloom01";
        public const string UIBloom01 = "ui_bloom01";
        /// <summary>
        /// Here the constant name and its string differ; lookups use the string, not CoinBlow.
        /// </summary>
        public const string CoinBlow = "jinbibaozha01";
        public const string CoinBlast01 = "coin_blast_01";
        public const string Explode1 = "explode_01";
        public const string RoomCheckPop = "room_check";
    }
}
