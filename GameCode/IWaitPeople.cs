/*
 * A waiting guest exposing its GuestData and whether another shares its group.
 */
using GameCode.Data;

namespace GameCode
{
    public interface IWaitPeople
    {
        bool InSameGroup(IWaitPeople people);

        GuestData GuestData { get; }
    }
}
