/*
 * Time units as negative codes; the Every names alias the same values.
 */
namespace GameCode
{
	public enum TimeType
	{			
        Second = -1,
        Minute = -2,
        Hour = -3,
        Day = -4,
        EveryMinute = Minute,
        EveryHour = Hour,
        EveryDay = Day
    }
}
