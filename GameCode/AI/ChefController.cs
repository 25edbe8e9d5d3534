/*
 * Takes this worker's work animation from its dining room, using the worker's locateId.
 */
using Config;

namespace GameCode.AI
{
    public class ChefController : ServeWorkerController
    {
        public override string CustomWorkAnimName()
        {
            // The cast throws if Room is not a RoomDining.
            return ((RoomDining)Room).GetWorkerActionOfIndex(Data.locateId);
        }
    }
}
