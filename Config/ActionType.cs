/*
 * Numbers action kinds in blocks by thousands: the 1000s run from Idle to Shit, the 2000s from
 * Come to Home and the 3000s from Eat to Massage, with None at zero.
 */
namespace Config
{
    public enum ActionType
    {
        Idle = 1000,
        WatchTv = 1001,
        Sleep = 1100,
        Sofa = 1002,
        Shower = 1200,
        Wash = 1201,
        Shit = 1202,


        Come = 2000,
        Work = 2001,
        Rest = 2002,
        Home = 2003,

        Eat = 3000,
        Drink = 3001,
        Spring = 3002,
        BackRoom = 3003,
        Play = 3004,
        Visit = 3005,
        Massage = 3006,

        /// <summary>
        /// No current action.
        /// </summary>
        None = 0,
    }
}
