/*
 * The gem and pet store window. On open it notes whether gems were ever bought, builds the product
 * list from the store config and tells the scroll view how many rows to render, and each row gets
 * its product and that flag. Pet and pet-food entries appear only with the pet feature on, gems
 * always appear, and other types are left out. The first gem purchase rebuilds the list so rows
 * re-render without the first-purchase flag.
 */
using System.Collections.Generic;
using Config;
using GameCode.SDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Core;
using GameCode.Data;

namespace GameCode.UI
{
    public class UIStore : UIController<UIStore>
    {
        public UIPocket pocket;
        public ScrollView  productsView;

        public object Source { get; set; }

        private List<PurchaseProduct> _products;
        /// <summary>
        /// True until the first gem purchase, and passed to every row's UpdateItem.
        /// </summary>
        private bool _noPurchaseBefore;

        protected override void OnAwake()
        {
            _products = new List<PurchaseProduct>();
            // The scroll view calls this per visible row index, so _products must match numItems.
            productsView.onItemRender.AddListener(OnRenderProduct);
        }

        void OnRenderProduct(int index, Transform trans)
        {
            var product = _products[index];
            var item    = trans.GetComponent<UIStoreProduct>();
            item.SetProduct(product);
            item.UpdateItem(_noPurchaseBefore);
        }

        protected override void OnOpen()
        {
            pocket.Init(this);
            pocket.Show(true);

            _noPurchaseBefore = !PurchaseData.HasPurchased(StoreItemType.Gems);

            ShowProductsList();
        }

        protected override void OnClose(bool destroy)
        {
            // Source is cleared so a later open does not keep a stale origin for
            // OnPurchaseSuccess.
            Source = null;
        }

        public static bool HasProduct()
        {
            // Uses the same filter as ShowProductsList and returns at the first product that would
            // be listed.
            foreach (var item in ConfigStore.FindAll())
            {
                if (FeatureManager.instance.IsPetEnable())
                {
                    if (item.itemType == StoreItemType.Pet || item.itemType == StoreItemType.PetFood)
                    {
                        return true;
                    }
                }

                if (item.itemType == StoreItemType.Gems)
                {
                    return true;
                }
            }

            return false;
        }

        void ShowProductsList()
        {
            _products.Clear();
            foreach (var item in ConfigStore.FindAll())
            {
                if (FeatureManager.instance.IsPetEnable())
                {
                    if (item.itemType == StoreItemType.Pet || item.itemType == StoreItemType.PetFood)
                    {
                        // Pet products are wrapped from the config alone, while gems come from the
                        // purchasing manager by store id.
                        _products.Add(new PurchaseProduct { Config = item });
                        continue;
                    }
                }

                if (item.itemType == StoreItemType.Gems)
                {
                    _products.Add(PurchasingManager.instance.GetProduct(item.storeId));
                }
            }

            // Setting numItems triggers the scroll view to render rows through OnRenderProduct.
            productsView.numItems = (uint)_products.Count;
        }


        public void OnPurchaseSuccess(PurchaseProduct product)
        {
            // Source is an object, so this holds only when the opener stored that exact Type
            // instance.
            if (Source == typeof(UIFirstCharge))
            {
                SdkLoader.instance.LogEvent("FirstChargePurchase");
            }

            if (_noPurchaseBefore && product.Config.itemType == StoreItemType.Gems)
            {
                _noPurchaseBefore = false;
                ShowProductsList();
            }
        }

        public void GemsCollectFx(Vector2 startPos)
        {
            UITool.GemsCollectFx(startPos, pocket);
        }

        public static void OpenStore(System.Action<UIStore> complete = null)
        {
            // The UI opens only if TryPurchase passes and at least one product would be listed,
            // otherwise complete is not called.
            if (UITool.TryPurchase() && HasProduct())
            {
                OpenUI(complete);
            }
        }
    }
}
