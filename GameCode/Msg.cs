/*
 * Integer message ids: resources sit in the low tens, room events in the hundreds, staff and ads
 * in the ten-thousands, and guide and quest completion near eighty thousand.
 */
namespace GameCode
{
    public static class Msg
    {
        public const int Coin = 10;
        public const int Power = 11;
        /// <summary>
        /// Gems is 14 while GuestTraffic below is 12, so ids are not in order; check for uniqueness
        /// before adding one.
        /// </summary>
        public const int Gems = 14;
        public const int GuestTraffic = 12;
        public const int Setting = 501;
        public const int RoomItemLevelUp = 100;
        public const int RoomUnlock = 101;//房间解锁
        public const int RoomItemRent = 102;
        public const int RoomItemBuyRented = 103;
        public const int GuestRoomUpdate = 110;
        public const int HireEmployee = 10011;
        public const int FireEmployee = 10012;
        public const int StartAd = 10101;
        public const int StopAd = 10102;
        public const int SpringHarvest = 70001;

        public const int GuideCompleted = 80001;
        public const int QuestCompleted = 80002;
    }
}
