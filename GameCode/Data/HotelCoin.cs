/*
 * Holds the hotel's coin balance and total earnings as one saved record. The coin is mirrored into
 * a reactive property that observers can subscribe to. OnLoad copies the loaded coin into that
 * property, and SetCoin updates both together.
 */
using System;
using Config;
using UniRx;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Hotel)]
    [ES3Serializable]
    public class HotelCoin : SingleSaveData<HotelCoin>
    {
        public DoubleReactiveProperty RCoin { get; } = new DoubleReactiveProperty();

        public double coin;
        public double totalEarn;

        public override int Id => 0;

        public override void OnLoad()
        {
            base.OnLoad();
            RCoin.Value = coin;
        }

        public void SetEarn(double value)
        {
            totalEarn = value;
            IsDirty = true;
        }

        public void AddEarn(double value)
        {
            SetEarn(totalEarn + value);
        }

        public void SetCoin(double value, bool save = false)
        {
            // Negative balances are clamped, e.g. -5 becomes 0.
            value = Math.Max(0, value);
            coin = value;
            RCoin.Value = value;
            this.SaveOrDirty(save);
        }
    }
}
