/*
 * Abstract store backend. Both GetProduct overloads scan GetAllProducts and match each product
 * through its ConfigStore entry, by config id or by storeId.
 */
using System;
using System.Threading.Tasks;
using Config;

namespace GameCode
{
    public abstract class Purchaser
    {
        public bool Initialized { get; protected set; }
        
        public PurchaseProduct GetProduct(int id)
        {
            var list = GetAllProducts();
            // A null list, for example before the backend is ready, yields null rather than an
            // exception.
            if (list == null) return null;
            foreach (var product in list)
            {
                // Re-queries ConfigStore for every product instead of using the cached Config, and
                // the first match wins.
                var config = ConfigStore.FindOfStoreId(product.Id);
                if (config != null && config.id == id) return product;
            }

            return null;
        }
        public PurchaseProduct GetProduct(string storeId)
        {
            var list = GetAllProducts();
            if (list == null) return null;
            foreach (var product in list)
            {
                var config = ConfigStore.FindOfStoreId(product.Id);
                if (config!= null && config.storeId == storeId) return product;
            }
            return null;
        }
        public abstract PurchaseProduct[] GetAllProducts();
        public abstract void RestorePurchases(Action<bool> onComplete);
        public abstract void RestorePurchases();
        public abstract Task<bool> StartPurchase(PurchaseProduct product);

        public virtual void Start()
        {
        }
    }
}
