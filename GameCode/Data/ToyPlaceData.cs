/*
 * Records one placed toy in the hotel save path: which toy, which hotel map, and where on that
 * map.
 */
using System;
using UnityEngine;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    [SaveData(path = SaveDataPath.Hotel, array = true)]
    public class ToyPlaceData : SaveData<ToyPlaceData>
    {
        public int id;

        public int toyId;

        public int map;

        public Vector2 position;

        public override int Id => id;

        public static ToyPlaceData Create(int toyId, int hotelId)
        {
            return new ToyPlaceData
            {
                id = Guid.NewGuid().GetHashCode(),
                toyId = toyId,
                map = hotelId,
            };
        }

        public override string ToString()
        {
            return "ToyId: " + id + ", Pos: " + position;
        }
    }
}
