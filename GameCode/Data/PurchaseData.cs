/*
 * Records store purchases as one saved entry per store id, counting repeats and stamping the
 * latest server time on each. AddPurchase creates or updates the entry, notifies PurchaseUpdate,
 * then saves. HasPurchased checks either a store id or the configured item type of any recorded
 * purchase.
 */
using System;
using Config;
using UniRx;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Player, array = true)]
    [ES3Serializable]
    public class PurchaseData : ListSaveData<PurchaseData>
    {
        public static Subject<PurchaseData> PurchaseUpdate { get; private set; } = new Subject<PurchaseData>();
        
        public string storeId;

        public long timestamp;

        public int times;

        /// <summary>
        /// Observers of PurchaseUpdate see the new count and timestamp before the entry is written.
        /// </summary>
        public static void AddPurchase(string id)
        {
            var pur = Collection.Find(id);
            if (pur == null)
            {
                pur = new PurchaseData();
                pur.storeId = id;
                pur.times = 1;
                pur.timestamp = Game.GetServerTime();
                
                Collection.Add(pur);
            }
            else
            {
                pur.times += 1;
                pur.timestamp = Game.GetServerTime();
            }
            
            PurchaseUpdate.OnNext(pur);
            
            pur.Save();
        }

        public static bool HasPurchased(string id)
        {
            return Collection.Find(id) != null;
        }

        public static bool HasPurchased(StoreItemType type)
        {
            foreach (PurchaseData data in Collection)
            {
                ConfigStore.Data config = ConfigStore.FindOfStoreId(data.storeId);
                // Entries whose store id has no config row are skipped.
                if (config != null && config.itemType == type)
                    return true;
            }

            return false;
        }

        public override int Id => storeId.GetHashCode();
    }
}
