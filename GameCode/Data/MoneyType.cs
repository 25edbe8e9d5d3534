namespace GameCode.Data
{
    /// <summary>
    /// Values of HotelData.lastMoneySource; only NormalOut earnings are multiplied by the double
    /// time bonus.
    /// </summary>
    public enum MoneyType
    {
        NormalOut = 0,
        PlayerItem = 1,
        Offline = 2,
    }
}
