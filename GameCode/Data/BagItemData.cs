/*
 * Tracks how many of one warehouse item the player holds, as a reactive quantity that UI code can
 * observe. All changes go through SetQuantity, which clamps at zero and either saves or only marks
 * the record dirty depending on the save flag; Use checks the stock before spending.
 */
using System;
using System.Collections.Generic;
using Config;
using UniRx;
using UnityEngine;

namespace GameCode.Data {
    // 仓库道具数据
    [SaveData(path = SaveDataPath.Player, array = true)]
    [ES3Serializable]
    [Serializable]
    public class BagItemData : SaveData<BagItemData> {
        public int id;
        public IntReactiveProperty quantity = new IntReactiveProperty();

        private ConfigBagItem.Data _config;
        public override int Id => id;
        public ConfigBagItem.Data Config {
            get => _config ?? (_config = ConfigSource<ConfigBagItem,ConfigBagItem.Data>.FindOfId(id));
            set => _config = value;
        }
        
        public void AddQuantity(int value, bool save = true) {
            SetQuantity(this.quantity.Value + value, save);
        }
        
        public void SetQuantity(int value, bool save = true) {
            // Clamped, so AddQuantity(-5) on a quantity of 3 leaves 0 rather than -2.
            this.quantity.Value = Mathf.Max(0, value);
            this.SaveOrDirty(save);
        }

        public bool Usable(int amount = 1) {
            return quantity.Value >= amount;
        }

        /// <summary>
        /// Returns false and changes nothing when fewer than amount are held; a successful use
        /// always saves.
        /// </summary>
        public bool Use(int amount = 1) {
            if (!Usable(amount))
                return false;
            
            SetQuantity(quantity.Value - amount);
            return true;
        }

        public static List<BagItemData> CreateDefault() {
            var datas = ConfigSource<ConfigBagItem,ConfigBagItem.Data>.FindAll();
            List<BagItemData> result = new List<BagItemData>(datas.Length);
            foreach (var data in datas) {
                // Only config rows with an id above 10000 get a starting entry, each with quantity
                // 1; the list capacity is sized for all rows.
                if (data.id > 10000) {
                    result.Add(new BagItemData() {
                        id = data.id,
                        Config = data,
                        quantity = new IntReactiveProperty(1),
                    });    
                }
            }
            return result;
        }
    }
}
