namespace Config
{
    /// <summary>
    /// Numbers map kinds: Standard is 1 and Activity is 2.
    /// </summary>
    public enum MapType
    {
        Standard = 1,
        Activity = 2,
    }
}
