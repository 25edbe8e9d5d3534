namespace Config
{
    /// <summary>
    /// Levels 1 to 3 are the values that ConfigSkill.Parse takes from scene % 1000.
    /// </summary>
    public enum RoomLevel
    {
        SingleRoom = 1,
        DoubleRoom,
        VipRoom,
    }
}
