/*
 * Numbers item kinds in blocks by thousands, and a comment naming its group opens each block that
 * has one. For the blocks from 1001 to 11002, the value divided by 1000 equals a RoomType value;
 * for example, Fountain 7001 gives 7, which is SpringRoom. GemsItem, Static and the 90000 block
 * sit outside that pattern.
 */
namespace Config
{
    public enum ItemType
    {
        None = 0,
        /// <summary>
        ///房间.
        /// </summary>
        Bed = 1001,
        Tv = 1002,
        Toilet = 1003,
        Bathtub = 1004,
        Basin = 1005,
        Ipad = 1006,
        Refrigerator = 1007,
        SafeBox = 1008,
        TempController = 1009,
        Wifi = 1010,
        Desk = 1011,
        Sofa = 1012,
        LuxuryArmchair = 1013,
        Kitchen = 1014,
        DinnerTable = 1015,
        DeckChair = 1016,
        MassageSpa = 1017,
        Decorator1 = 1018,
        Decorator2 = 1019,
        Freezer = 1020,
        SwimmingPool = 1021,
        Garden = 1022,

        /// <summary>
        ///餐厅.
        /// </summary>
        DiningTable = 2001,
        DiningBar = 2002,
        DiningCook = 2003,
        CakeTable = 2004,
        WineBarrel = 2005,
        LongTable = 2006,
        WaterBar = 2007,
        FoodTable = 2008,
        RoundTable = 2009,

        /// <summary>
        ///大堂.
        /// </summary>
        FrontTable = 3001,
        PC = 3002,
        Phone = 3003,
        Picture = 3004,
        Lamp = 3005,
        Baggage = 3006,
        TeaTable = 3007,
        RoundChair = 3008,

        /// <summary>
        ///停车场.
        /// </summary>
        ParkingSlot = 4001,
        ETC = 4002,

        /// <summary>
        ///电力.
        /// </summary>
        Engine = 5001,
        Battery = 5002,

        /// <summary>
        ///清洁.
        /// </summary>
        CleanCar = 6001,
        CleanTool = 6002,
        Cleaner = 6003,

        Fountain = 7001,
        SpringShower = 7002,
        SpringBar = 7003,
        SpringChair = 7004,
        LongChair = 7005,

        Mermaid = 7006,
        Torii = 7007,
        Bridge = 7008,
        喷泉 = 7009,
        Sphinx = 7010,
        HotPot = 7011,

        /// <summary>
        /// The 8000 block starts at 8002; no 8001 is defined.
        /// </summary>
        WineTable = 8002,
        DjMachine = 8003,
        AudioPlayer = 8004,
        Arcade = 8005,
        Carpet = 8006,
        TableSoccer = 8007,

        Bowling = 9001,
        Billiard = 9002,

        /// <summary>
        /// No 10001 is defined; this block starts at 10002.
        /// </summary>
        IntroBoard = 10002,
        GuideBoard = 10003,
        Pillar = 10004,

        MassageChair = 11001,
        Volcano = 11002,
        /// <summary>
        ///道具.
        /// </summary>
        GemsItem = 100001,

        /// <summary>
        /// TypeUtility.IgnoreOnBuild treats this value the same way as ParkingSlot.
        /// </summary>
        Static = 100,

        /// <summary>
        /// Named by RoomItem only (icons, usable items, doors); no config row has them, so they
        /// sit in a block of their own.
        /// </summary>
        UnderParkingLot = 90001,
        ParkingOpen = 90002,
        UnderMoneyPot = 90003,
        MoneyPot11 = 90004,
        spacecraft = 90005,
        treadmill = 90006,
        largeOrgan = 90007,
        BarberChair = 90008,
        RoomBroadcast = 90009,
        karaoke = 90010,
        door1 = 90011,
        door2 = 90012,
    }
}
