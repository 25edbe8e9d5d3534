namespace Core
{
    /// <summary>
    /// How a scale value combines with the base: as a percent of it, added to it, or replacing it.
    /// </summary>
    public enum ScaleType
    {
        Percent,//百分比
        Add,//附加
        Force//强制

    }
}
