namespace Config
{
    /// <summary>
    /// Values are used as the thousands part of a skill scene code, so reordering breaks those
    /// codes.
    /// </summary>
    public enum RoomType
    {
        /// <summary>
        /// 客房
        /// </summary>
        GuestRoom = 1,
        /// <summary>
        /// 餐厅
        /// </summary>
        DiningRoom,
        /// <summary>
        /// 大厅
        /// </summary>
        HallRoom,
        /// <summary>
        /// 停车场
        /// </summary>
        ParkingRoom,
        /// <summary>
        /// 供电设施
        /// </summary>
        PowerRoom,
        /// <summary>
        /// 清洁用具
        /// </summary>
        CleanRoom,

        /// <summary>
        /// Numbered 7 onwards; append new rooms at the end.
        /// </summary>
        SpringRoom,
        BarRoom,
        EntertainingRoom,
        MuseumRoom,
        MassageRoom,
        /// <summary>
        /// Checked by the first-hotel log events only; no config room has this type.
        /// </summary>
        AdTower,

        /// <summary>
        /// One past the room types above; sizes the per-type room list.
        /// </summary>
        Max,
        /// <summary>
        /// No room, such as the start of a guest's route.
        /// </summary>
        None = 0,
    }
}
