/*
 * Facade that forwards store calls to whichever Purchaser the last Init call installed. It
 * remembers the product passed to the latest StartPurchase so that AddPurchasedItem can apply the
 * bonus to that product alone, and it grants rewards according to the item type in the store
 * config. OnPurchaseComplete exists only after OnAwake has run.
 */
using System.Threading.Tasks;
using Cinemachine;
using Config;
using Core;
using GameCode.Data;
using UniRx;
using UnityEngine;
using GameCode.SDK;

namespace GameCode
{
    public class PurchasingManager: ClassGameSystem<PurchasingManager>
    {
        private Purchaser _purchaser;
        public bool Initialized => _purchaser is {Initialized:true};
        private PurchaseProduct _currentPurchaseProduct;
        public Subject<bool> OnPurchaseComplete { get; private set; }

        public PurchaseProduct[] GetAllProducts() => _purchaser?.GetAllProducts();

        public PurchaseProduct GetProduct(string storeId) => _purchaser?.GetProduct(storeId);
        public PurchaseProduct GetProduct(int id) => _purchaser?.GetProduct(id);
        /// <summary>
        /// The parameterless Init installs the default backend, while the overload below accepts
        /// any Purchaser; whichever call runs last wins.
        /// </summary>
        public void Init() => _purchaser = new ZaldetroPurchaser();
        public void Start()
        {
            _purchaser?.Start();
        }

        public void Init(Purchaser purchaser)
        {
            _purchaser = purchaser;
        }


        public Task<bool> StartPurchase(PurchaseProduct product)
        {
            OnStartPurchase(product);
            // With no purchaser this returns a null task, not a false result, although the product
            // is still recorded.
            return _purchaser?.StartPurchase(product);
        }
        protected override void OnAwake()
        {
            OnPurchaseComplete = new Subject<bool>();
        }
        protected override void OnDestroy()
        {
            
        }

        public void RestorePurchases(System.Action<bool> action)
        {
            _purchaser?.RestorePurchases(action);
        }

        public void RestorePurchases() => _purchaser?.RestorePurchases();

        private void OnStartPurchase(PurchaseProduct p)
        {
            _currentPurchaseProduct = p;
        }
        
        public void AddPurchasedItem(PurchaseProduct product)
        {
            if(product == null) throw new System.ArgumentNullException();
            var data = ConfigStore.FindOfStoreId(product.Id);
            var type = data.itemType;

            // Types with no case here, such as skins or stickers, grant nothing.
            switch (type)
            {
                case StoreItemType.Gems:
                    var count = data.amount;
                    // The bonus needs the same instance that was given to StartPurchase: an amount
                    // of 100 with a bonus becomes (int)(100 * 2) = 200.
                    if (_currentPurchaseProduct != null && _currentPurchaseProduct == product)
                    {
                        count = (int)(count * _currentPurchaseProduct.GetBonus());
                    }
                    PlayerData.Data.AddGems(count);
                    break;
                case StoreItemType.Manager:
                    PlayerData.Data.AddNewOperator(data.itemId);
                    break;
                case StoreItemType.TimePackage:
                    DataHelper.AddPlayerItems(data.Items);
                    break;
             }
            
        }

    }
}
