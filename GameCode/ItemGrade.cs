namespace GameCode
{
    /// <summary>
    /// Number of users an item must still have room for.
    /// </summary>
    public enum ItemGrade
    {
        Happy = 1,
    }
}
