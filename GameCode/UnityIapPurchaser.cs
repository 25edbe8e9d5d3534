/*
 * Unity IAP backend. The constructor builds a catalog from ConfigStore and calls
 * UnityPurchasing.Initialize, and OnInitialized later stores the controller and marks the backend
 * ready. StartPurchase returns a task that ProcessPurchase or OnPurchaseFailed completes, and only
 * one purchase may be pending at a time. ProcessPurchase grants rewards right away while the game
 * is running; otherwise it caches the event for RestorePurchases() to replay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Config;
using Core;
using GameCode.Data;
using GameCode.SDK;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace GameCode
{
    public class UnityIapPurchaser : Purchaser, IStoreListener
    {
        public IStoreController storeController;
        public IExtensionProvider provider;
        /// <summary>
        /// Holds the single pending purchase, which is completed by the store callbacks.
        /// </summary>
        private TaskCompletionSource<bool> _taskPurchase;
        private readonly HashSet<PurchaseEventArgs> _cachedPurchases;
        public UnityIapPurchaser()
        {
           InitializeAsync();
           _cachedPurchases = new HashSet<PurchaseEventArgs>();
        }

        /// <summary>
        /// Virtual so a subclass can supply a different purchasing module.
        /// </summary>
        protected virtual IPurchasingModule GetPurchasingModule()
        {
            return StandardPurchasingModule.Instance();
        }

        private void InitializeAsync()
        {
            if (Initialized) return;
            
            var builder = ConfigurationBuilder.Instance(GetPurchasingModule());
            
            var datas = ConfigStore.FindAll();
            
            foreach (var data in datas)
            {
                AddProduct2Builder(builder,data);
            }
            

            // The outcome arrives later through OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this,builder);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
            provider = extensions;
            // From here on, GetAllProducts returns wrappers instead of null.
            Initialized = true;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
        }

        private void RestorePurchasesOnInitialized()
        {
        }

        /// <summary>
        /// Gems become consumables with a currency payout of their amount. Manager, Skin and
        /// Sticker become non-consumables whose payout carries the itemId. Coupon, Bundle and
        /// Subscription are not added to the catalog, and any other type is logged.
        /// </summary>
        private void AddProduct2Builder(ConfigurationBuilder builder, ConfigStore.Data data)
        {
            switch (data.itemType)
            {
               case StoreItemType.Gems:
                   builder.AddProduct(data.storeId,ProductType.Consumable,null,new PayoutDefinition(PayoutType.Currency,data.itemType.ToString(),data.amount));
                    break;
               case StoreItemType.Manager:
                   builder.AddProduct(data.storeId,ProductType.NonConsumable,null,new PayoutDefinition(PayoutType.Other,data.itemType.ToString(),data.itemId));
                    break;
               case StoreItemType.Skin:
                   builder.AddProduct(data.storeId,ProductType.NonConsumable,null,new PayoutDefinition(PayoutType.Resource,data.itemType.ToString(),data.itemId));
                   break;
               case StoreItemType.Sticker:
                   builder.AddProduct(data.storeId,ProductType.NonConsumable,null,new PayoutDefinition(PayoutType.Resource,data.itemType.ToString(),data.itemId));
                   break;
               case StoreItemType.Coupon:
                   break;
               case StoreItemType.Bundle:
                   break;
               case StoreItemType.Subscription:
                   break;
               default:
                   Dbg.ErrorT(this,$"AddProduct UnDefined: {data.storeId},{data.itemType}");
                   break;
            }
        }

        public override PurchaseProduct[] GetAllProducts()
        {
            if (!Initialized) return null;
            var products = storeController?.products.all;
            if (products == null) return null;
            // Fresh wrappers are created on every call, so their bonus flags are not kept between
            // calls.
            var list = new PurchaseProduct[products.Length];
            for (var index = 0; index < products.Length; index++)
            {
                list[index] = new UnityIapProduct(products[index]);
            }

            return list;
        }

        public override Task<bool> StartPurchase(PurchaseProduct product)
        {
            // While a purchase is pending, any further request resolves to false at once.
            if (_taskPurchase!= null && !_taskPurchase.Task.IsCompleted)
            {
                Dbg.ErrorT(this,"StartPurchaseError: HasPurchaseNotFinished");
                return Task.FromResult(false);
            }
            // The cast throws if the product didn't come from this purchaser.
            var unityIapProduct = (UnityIapProduct)product;
            _taskPurchase = new TaskCompletionSource<bool>();
            storeController.InitiatePurchase(unityIapProduct.source);
            return _taskPurchase.Task;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            if (_taskPurchase == null)
            {
                return;
            }
            if (failureReason == PurchaseFailureReason.UserCancelled)
            {
                // A user cancel leaves the task canceled, so awaiting it throws
                // TaskCanceledException instead of returning false.
                _taskPurchase.TrySetCanceled();
                return;
            }
            _taskPurchase.SetResult(false);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
        {
            // Completes the pending task before the receipt is checked. TrySetResult ignores a
            // task that is already finished, which is the case for replayed purchases.
            _taskPurchase?.TrySetResult(true);

            var product = purchaseEvent.purchasedProduct;
            if (product != null && product.hasReceipt)
            {
                // Events that arrive while the game isn't running are held until
                // RestorePurchases() replays them.
                if (!Game.IsRunning)
                {
                    CacheRestorePurchases(purchaseEvent);
                }
                else
                {
                    // Order: revenue tracking, then the grant, then the purchase record, then the
                    // completion signal to subscribers.
                    SdkLoader.Adapter.TrackRevenue(product.definition.id,decimal.ToDouble(product.metadata.localizedPrice),product.metadata.isoCurrencyCode,product.transactionID);
                    AddPurchasedItem(product);
                    PurchaseData.AddPurchase(product.definition.id);
                    Core.ClassSingleton<PurchasingManager>.instance.OnPurchaseComplete?.OnNext(true);
                }
            }
            else Core.ClassSingleton<PurchasingManager>.instance.OnPurchaseComplete?.OnNext(false);

            // Returning Complete tells Unity IAP the transaction is finished, so it is not
            // delivered again.
            return PurchaseProcessingResult.Complete;
        }

        private void AddPurchasedItem(Product product)
        {
            if (product == null)
            {
                throw new Exception("AddPurchasedItem:ProductNull");
            }

            if (product.definition.payout == null)
            {
                throw new Exception("AddPurchasedItem:PayoutNull");
            }
            // Finds the wrapper whose source equals the product; First throws when there is no
            // match.
            Core.ClassSingleton<PurchasingManager>.instance.AddPurchasedItem(GetAllProducts().Cast<UnityIapProduct>().First(x =>object.Equals(x.source,product) ));
        }

        private void CacheRestorePurchases(PurchaseEventArgs purchaseEvent)
        {
            _cachedPurchases.Add(purchaseEvent);
        }

        public override void RestorePurchases()
        {
            // Each cached event is passed through ProcessPurchase again, which grants it only if
            // Game.IsRunning is true by then.
            if (_cachedPurchases.Count > 0)
            {
                foreach (var purchaseEvent in _cachedPurchases)
                {
                    ProcessPurchase(purchaseEvent);
                }
                _cachedPurchases.Clear();
            }
        }

        public override void RestorePurchases(Action<bool> onComplete)
        {
            if (!Initialized)
            {
                onComplete?.Invoke(false);
                return;
            }
            // Transactions are restored only on Apple platforms, and every other platform reports
            // false.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                provider.GetExtension<IAppleExtensions>().RestoreTransactions(result =>
                {
                    onComplete?.Invoke(result);
                });
                return;
            }
            onComplete?.Invoke(false);
        }

        private class UnityIapProduct:PurchaseProduct
        {
            public readonly Product source;
            
            public override bool IsValid => source.availableToPurchase;
            public override string Id => source.definition.id;

            public UnityIapProduct(Product product)
            {
                source = product;
            }

            public bool IsProduct(Product other)
            {
                return source != null && source.Equals(other);
            }
            public override string GetLocalizedPrice()
            {
                if (source == null) return "???";
                // Prefers the Google price string when that metadata exists, otherwise uses the
                // generic localized price.
                var p = GetGoogleProductMetadataExtension.GetGoogleProductMetadata(source.metadata);
                return p == null ? source.metadata.localizedPriceString : p.localizedPriceString;
            }
        }
    }
}
