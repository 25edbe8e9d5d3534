/*
 * Stores the current gem balance and a lifetime total of gems added, as a single record under the
 * player path, and mirrors the balance into RGems for observers. Every change goes through
 * SetGems, which updates the field and the property and then saves or marks the record.
 */
using System;
using UniRx;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Player)]
    [ES3Serializable]
    public class PlayerGems : SaveData<PlayerGems>
    {
        public ReactiveProperty<uint> RGems { get; } = new ReactiveProperty<uint>();

        [ES3Serializable] public uint gems;

        [ES3Serializable] public uint totalGems;

        public override int Id => 0;

        public override void OnLoad()
        {
            base.OnLoad();
            RGems.Value = gems;
        }

        public void AddGems(uint value, bool save = true)
        {
            totalGems += value;
            SetGems(gems + value, save);
        }

        public void CostGems(uint value, bool save = true)
        {
            // Floors at zero instead of wrapping: a cost of 50 with 30 gems leaves 0.
            SetGems(value > gems ? 0 : gems - value, save);
        }

        public void SetGems(uint value, bool save = true)
        {
            value = Math.Max(0, value);
            gems = value;
            RGems.Value = value;
            this.SaveOrDirty(save);
        }
    }
}
