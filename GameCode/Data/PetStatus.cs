/*
 * What a pet is currently doing, from idle to traveling.
 */
namespace GameCode.Data
{
    public enum PetStatus
    {
        Idle = 0,
        Identifying = 1,
        Teaching = 2,
        Training = 3,
        Working = 4,
        Traveling = 5,
    }
}
