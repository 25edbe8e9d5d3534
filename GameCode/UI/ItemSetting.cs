/*
 * Holds serializable data for a weighted prize wheel. ItemSetting exposes its weight through
 * IWeight, and ItemSlot keeps an angular range and picks a landing angle inside it.
 */
namespace GameCode.UI
{
    using System;
    using Config;
    using UnityEngine;
    using Random = UnityEngine.Random;

    [Serializable]
    public class ItemSetting : IWeight
    {
        public int itemId;
        public ConfigLuckyDraw.LuckyItem item;
        public int tier;
        public float weight;
        public float GetWeight => weight;
    }

    [Serializable]
    public class ItemSlot
    {
        public ConfigLuckyDraw.LuckyItem item;
        public float StartZ { get; set; }
        public float EndZ { get; set; }
        public float TargetZ { get; set; }
        public ConfigLuckyDraw.Data Data { get; set; }

        public float GetZ()
        {
            // Keeps 8 degrees away from each edge and stores the result in TargetZ; for example, a
            // range of 0 to 45 gives a value between 8 and 37, and the clamp keeps the result
            // inside the slot.
            return TargetZ = Mathf.Clamp(Random.Range(StartZ + 8, EndZ - 8), StartZ, EndZ);
        }
    }
}
