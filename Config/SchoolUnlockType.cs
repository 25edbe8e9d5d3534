namespace Config
{
    /// <summary>
    /// There are no explicit values: Default is 0, the enum default, and Gems is 1.
    /// </summary>
    public enum SchoolUnlockType
    {
        Default,
        Gems,
    }
}
