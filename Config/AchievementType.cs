/*
 * Numbers achievement kinds from 1 to 8, HotelStar first and FirstCharge last.
 */
namespace Config
{
    public enum AchievementType
    {
        HotelStar = 1,

        HotelEarn = 2,

        HotelBroke = 3,

        ActiveAd = 4,

        ManagerGets = 5,

        TotalGems = 6,

        AnyPay = 7,

        FirstCharge = 8,
    }
}
