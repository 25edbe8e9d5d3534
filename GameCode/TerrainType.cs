/*
 * Terrain something may use: ground, water, or all, which is zero.
 */
namespace GameCode
{
    public enum TerrainType
    {
        All = 0,//所有
        Ground = 1,
        Water = 2,
    }
}
