/*
 * Keeps a single saved running total of lucky-draw cash as a reactive float; AddCash adds to it
 * and only marks the record dirty, leaving the actual save to later.
 */
using System;
using Config;
using UniRx;
using UnityEngine;
using Random = System.Random;

namespace GameCode.Data {
    [SaveData(path = SaveDataPath.Player)]
    [ES3Serializable]
    [Serializable]
    public class LuckyDrawData : SingleSaveData<LuckyDrawData> {
        [ES3Serializable, SerializeField]
        public FloatReactiveProperty totalCash = new FloatReactiveProperty();

        public void AddCash(float cash) {
            totalCash.Value += cash;
            IsDirty = true;
        }
    }
}
