namespace GameCode.Data
{
    /// <summary>
    /// Marks a class as game data.
    /// </summary>
    public interface IData
    {
    }
}
