/*
 * One numbered parking slot. Its car is not saved, and the slot counts as empty while no car is
 * set.
 */
using System;
using Config;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    public class ParkingSlotData
    {
        [ES3Serializable]
        public int index;

        [NonSerialized]
        [ES3NonSerializable]
        public CarData carData;
        public bool Empty => carData == null;
    }
}
