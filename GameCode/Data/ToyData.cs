/*
 * Stores how many of one toy the player holds, as one saved entry per toy id, with the count in a
 * reactive property kept between zero and the config's MaxQuantity. CreateDefault builds the
 * starting set from unlocked config rows and their start quantities. Place records where the toy
 * sits in the active hotel's place data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Config;
using UniRx;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    [SaveData(path = SaveDataPath.Player, array = true)]
    public class ToyData : SaveData<ToyData>
    {
        public int id;

        public IntReactiveProperty quantity = new IntReactiveProperty();

        private ConfigToy.Data _config;

        public override int Id => id;

        public bool Usable => quantity.Value > 0;

        public ConfigToy.Data Config
        {
            get => _config ?? (_config = ConfigToy.FindOfId(id));
            set => _config = value;
        }

        public void AddQuantity(int value, bool save = true)
        {
            // Goes through SetQuantity, so the clamp applies both ways: with a max of 5 and 4
            // held, adding 3 gives 5 and adding -10 gives 0.
            SetQuantity(quantity.Value + value, save);
        }

        public void SetQuantity(int value, bool save = true)
        {
            quantity.Value = Mathf.Clamp(value, 0, Config.MaxQuantity);
            this.SaveOrDirty(save);
        }

        /// <summary>
        /// Returns false at zero; otherwise removes one and saves at once.
        /// </summary>
        public bool Use()
        {
            if (!Usable)
                return false;

            SetQuantity(quantity.Value - 1);

            return true;
        }

        /// <summary>
        /// Position lives in the hotel's place record, which the hotel's save writes, so the hotel
        /// is saved or marked dirty with this toy, and by default both are only marked.
        /// </summary>
        public ToyPlaceData Place(ToyPlaceData data, Vector2 pos, bool save = false)
        {
            var tpd = HotelData.Data.FindOrAddPlace(id, data);
            tpd.position = pos;
            this.SaveOrDirty(save);
            HotelData.Data.SaveOrDirty(save);

            return tpd;
        }

        public static List<ToyData> CreateDefault()
        {
            var all = ConfigToy.FindAll();
            // Sized for every config row, though only unlocked ones are added.
            var collection = new List<ToyData>(all.Length);
            foreach (ConfigToy.Data cd in all)
            {
                if (cd.Unlocked)
                    collection.Add(new ToyData
                    {
                        id = cd.id,
                        Config = cd,
                        quantity = new IntReactiveProperty(cd.startQuantity),
                    });
            }

            return collection;
        }
    }
}
