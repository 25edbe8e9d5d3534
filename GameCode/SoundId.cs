/*
 * Sound effect ids; each value is the constant name with an underscore inserted after Sfx.
 */
namespace GameCode
{
    public static class SoundId
    {
        public const string SfxClick = "Sfx_Click";
        public const string SfxLevelUp = "Sfx_LevelUp";
        public const string SfxGold = "Sfx_Gold";
        public const string SfxCoin = "Sfx_Coin";
        public const string SfxGreat = "Sfx_Great";
        public const string SfxDing01 = "Sfx_Ding01";
    }
}
