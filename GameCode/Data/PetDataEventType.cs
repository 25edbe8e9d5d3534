/*
 * Kinds of change reported about pet data, from deployment to evolution.
 */
namespace GameCode.Data
{
    public enum PetDataEventType
    {
        Deploy = 0,
        Food = 1,
        Travel = 2,
        Add = 3,
        Remove = 4,
        Evolve = 5,
    }
}
