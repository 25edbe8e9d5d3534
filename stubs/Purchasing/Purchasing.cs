// Stand-in for Unity IAP's UnityEngine.Purchasing: a store that lists the products it was given and refuses every payment.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;
using UnityEngine.StandIn;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Only two product types here; Unity IAP also has Subscription.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable }

    public enum PayoutType { Other, Currency, Resource }

    /// <summary>
    /// Complete is the only result here; Unity IAP also has Pending, which keeps the purchase open.
    /// </summary>
    public enum PurchaseProcessingResult { Complete }

    /// <summary>
    /// Unity IAP has further failure reasons; this stub's store only ever reports
    /// PurchasingUnavailable.
    /// </summary>
    public enum PurchaseFailureReason { PurchasingUnavailable, UserCancelled }

    public enum InitializationFailureReason { PurchasingUnavailable }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    /// <summary>Store-specific product ids; the project passes none.</summary>
    public class IDs { }

    public class PayoutDefinition
    {
        public PayoutDefinition(PayoutType type, string subtype, double quantity)
        {
            this.type = type;
            this.subtype = subtype;
            this.quantity = quantity;
        }

        public PayoutType type { get; }
        public string subtype { get; }
        public double quantity { get; }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type, PayoutDefinition payout)
        {
            this.id = id;
            this.type = type;
            this.payout = payout;
        }

        public string id { get; }
        public ProductType type { get; }
        public PayoutDefinition payout { get; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString, decimal localizedPrice, string isoCurrencyCode)
        {
            this.localizedPriceString = localizedPriceString;
            this.localizedPrice = localizedPrice;
            this.isoCurrencyCode = isoCurrencyCode;
        }

        public string localizedPriceString { get; }
        public decimal localizedPrice { get; }
        public string isoCurrencyCode { get; }
    }

    /// <summary>The metadata that the Google Play store adds; no product here comes from it.</summary>
    public class GoogleProductMetadata : ProductMetadata
    {
        internal GoogleProductMetadata(string localizedPriceString, decimal localizedPrice, string isoCurrencyCode)
            : base(localizedPriceString, localizedPrice, isoCurrencyCode) { }
    }

    public static class GetGoogleProductMetadataExtension
    {
        public static GoogleProductMetadata GetGoogleProductMetadata(this ProductMetadata productMetadata) => productMetadata as GoogleProductMetadata;
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; internal set; } = true;
        /// <summary>The stand-in store never sets it: no purchase is paid.</summary>
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products) => all = products;

        public Product[] all { get; }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() => s_Instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        private ConfigurationBuilder() { }

        /// <summary>
        /// The module is ignored in this stub, unlike Unity IAP, which builds its configuration
        /// from it.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();

        /// <summary>
        /// storeIDs is ignored here, so each product is known only by its id; Unity IAP maps
        /// store-specific ids.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs, PayoutDefinition payout)
        {
            products.Add(new ProductDefinition(id, type, payout));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// On the next frame the listener gets OnInitialized with the builder's products (no localized price).
        /// Every purchase then fails with PurchasingUnavailable and a restore answers false: no store takes payment here.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Every product gets an empty price string, price 0 and no currency code in this stub,
            // where Unity IAP fills them from the store.
            var products = builder.products.Select(d => new Product(d, new ProductMetadata("", 0m, ""))).ToArray();
            var store = new StandInStore(listener, new ProductCollection(products));
            Player.NextFrame(() => listener.OnInitialized(store, store));
        }

        private class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener _listener;

            public StandInStore(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                Player.NextFrame(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable));
            }

            public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default;

            public void RestoreTransactions(Action<bool> callback)
            {
                Player.NextFrame(() => callback?.Invoke(false));
            }
        }
    }
}
