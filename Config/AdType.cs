/*
 * Numbers ad kinds from 1: Newspaper, Radio and Tv, then Network as 4.
 */
namespace Config
{
    public enum AdType
    {
        Newspaper = 1,
        Radio,
        Tv,
        Network,
    }
}
