namespace Config
{
    /// <summary>
    /// There is only one pet kind, Standard, which is also the default zero.
    /// </summary>
    public enum PetType
    {
        Standard = 0,
    }
}
