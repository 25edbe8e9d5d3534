/*
 * Runs in-app purchases through the Zaldetro payment API. The constructor registers the payment,
 * missed-order and product-list delegates and requests the product list; the list delegate wraps
 * each entry as a ZaldetroProduct and marks the purchaser initialized. The missed-order query is
 * sent once both the product list has arrived and Start has been called, in either order, and any
 * missed order is replayed as a successful payment. StartPurchase hands back a task that the
 * payment delegate completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using Core;
using GameCode.Data;
using UnityEngine;

namespace GameCode.SDK
{
    public class ZaldetroPurchaser : Purchaser
    {
        readonly List<ZaldetroProduct> _products;
        bool _gameStarted;
        System.Threading.Tasks.TaskCompletionSource<bool> _purchaseCompletion;
        Action<bool> _restoreComplete;

        public class ZaldetroProduct : PurchaseProduct
        {
            public Zaldetro.Api.ZaldetroPaymentInfo paymentInfo;

            public override string Id => paymentInfo.item;

            /// <summary>
            /// The SDK price string is divided by 100 before display, so a price of "600" shows as
            /// ¥6 and "1250" as ¥12.5.
            /// </summary>
            public override string GetLocalizedPrice() => "¥" + (float.Parse(paymentInfo.price) / 100f);

            public override bool IsValid => paymentInfo != null;
        }

        public ZaldetroPurchaser()
        {
            _products = new List<ZaldetroProduct>();

            Zaldetro.Api.ZaldetroPaymentDelegate.setPaymentDelegate(PaymentDelegate);
            Zaldetro.Api.ZaldetroPaymentDelegate.setMissOrderDelegate(MissOrderDelegate);
            Zaldetro.Api.ZaldetroPaymentDelegate.setProductListDelegate(ProductListDelegate);
            Zaldetro.Api.ZaldetroPayment.GetProductList();
        }

        public override void Start()
        {
            _gameStarted = true;

            // If the list has not arrived yet, ProductListDelegate sends this query itself once it
            // does, since _gameStarted is then true.
            if (_products.Count > 0)
            {
                Zaldetro.Api.ZaldetroPayment.QuaryMissOrder();
            }
        }

        private void MissOrderDelegate(Zaldetro.Api.ZaldetroOrderInfo orderinfos)
        {
            Debug.Log("Zaldetro----MissOrderDelegate:-----" + orderinfos?.orderId);

            if (orderinfos != null)
            {
                PaymentDelegate(Zaldetro.Api.ZaldetroConstants.PaymentEvent.PAYMENT_SUCCESS, orderinfos);
            }

            // The restore callback is one-shot: it learns whether an order came back and is then
            // dropped.
            _restoreComplete?.Invoke(orderinfos != null);
            _restoreComplete = null;
        }

        private void PaymentDelegate(Zaldetro.Api.ZaldetroConstants.PaymentEvent paymentEvent,
            Zaldetro.Api.ZaldetroOrderInfo orderinfo)
        {
            Debug.Log($"Zaldetro------PaymentDelegate--paymentEvent:-----" + paymentEvent + " " + orderinfo.orderId);

            switch (paymentEvent)
            {
                case Zaldetro.Api.ZaldetroConstants.PaymentEvent.PAYMENT_SUCCESS:
                    Debug.Log("⽀付成功");
                    // First needs the order's item among the loaded products; with no match it
                    // throws InvalidOperationException.
                    var product = _products.First(x => x.paymentInfo.item == orderinfo.item);
                    PurchasingManager.instance.AddPurchasedItem(product);
                    PurchaseData.AddPurchase(orderinfo.item);
                    PurchasingManager.instance.OnPurchaseComplete?.OnNext(true);
                    // TrySetResult leaves an already completed task alone, so replayed missed
                    // orders arriving after a purchase finished don't throw; with no purchase
                    // started the source is null and nothing happens.
                    _purchaseCompletion?.TrySetResult(true);
                    break;
                case Zaldetro.Api.ZaldetroConstants.PaymentEvent.PAYMENT_CANCEL:
                    Debug.Log("⽀付取消");
                    PurchasingManager.instance.OnPurchaseComplete?.OnNext(false);
                    _purchaseCompletion?.TrySetResult(false);
                    break;
                case Zaldetro.Api.ZaldetroConstants.PaymentEvent.PAYMENT_ERROR:
                    Debug.Log("⽀付失败");
                    PurchasingManager.instance.OnPurchaseComplete?.OnNext(false);
                    _purchaseCompletion?.TrySetResult(false);
                    break;
                default:
                    _purchaseCompletion?.TrySetResult(false);
                    break;
            }
        }

        private void ProductListDelegate(List<Zaldetro.Api.ZaldetroPaymentInfo> list)
        {
            Debug.Log("Zaldetro------ProductListDelegate:-----" + (list.Count > 0 ? list[0].name : string.Empty));

            // Cleared first so a repeated product list replaces the products rather than adding
            // duplicates.
            _products.Clear();
            foreach (var vp in list)
            {
                _products.Add(new ZaldetroProduct() {paymentInfo = vp});
            }

            if (_gameStarted)
            {
                Zaldetro.Api.ZaldetroPayment.QuaryMissOrder();
            }

            Initialized = true;
        }

        public override PurchaseProduct[] GetAllProducts()
        {
            return _products.Cast<PurchaseProduct>().ToArray();
        }

        /// <summary>
        /// The SDK gives paid orders back as missed orders, delivered through the payment delegate;
        /// the missed-order callback answers whether an order came back.
        /// </summary>
        public override void RestorePurchases(Action<bool> onComplete)
        {
            _restoreComplete = onComplete;
            RestorePurchases();
        }

        public override void RestorePurchases()
        {
            Zaldetro.Api.ZaldetroPayment.QuaryMissOrder();
        }

        public override System.Threading.Tasks.Task<bool> StartPurchase(PurchaseProduct product)
        {
            // Each purchase gets a new completion source, and payment events complete only the
            // latest one.
            _purchaseCompletion = new System.Threading.Tasks.TaskCompletionSource<bool>();
            // The product must be a ZaldetroProduct; the as-cast gives null otherwise.
            Zaldetro.Api.ZaldetroPayment.CallPay((product as ZaldetroProduct).paymentInfo);
            return _purchaseCompletion.Task;
        }
    }
}
