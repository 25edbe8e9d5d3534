using UniRx;

namespace GameCode
{
    /// <summary>
    /// Hotel-wide flags the UI follows: the night sponsor shows while every checked-in guest
    /// sleeps, the clean sponsor while speed clean is on.
    /// </summary>
    public class HotelState
    {
        /// <summary>
        /// Set by HotelManager.UpdateGuestSleep.
        /// </summary>
        public BoolReactiveProperty IsAllGuestsSlept { get; } = new BoolReactiveProperty();

        /// <summary>
        /// Set by RoomManager.UpdateGuestRoomDirty.
        /// </summary>
        public BoolReactiveProperty SpeedCleanEnabled { get; } = new BoolReactiveProperty();
    }
}
