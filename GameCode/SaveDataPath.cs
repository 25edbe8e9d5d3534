/*
 * Which save data set something belongs to: player or hotel.
 */
namespace GameCode
{
    public enum SaveDataPath
    {
        Player,
        Hotel,
    }
}
