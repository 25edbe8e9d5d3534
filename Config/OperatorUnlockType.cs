namespace Config
{
    /// <summary>
    /// The unlock ways are numbered 1 to 3, and then Ad jumps to 5.
    /// </summary>
    public enum OperatorUnlockType
    {
        Tutorial = 1,
        Gems,
        Activity,
        Ad = 5,
    }
}
