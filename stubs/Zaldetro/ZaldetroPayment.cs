// Stand-in for the Zaldetro SDK's payments (ZaldetroPayment, ZaldetroPaymentDelegate, the payment and order infos): every payment answers unpaid.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.StandIn;

namespace Zaldetro.Api
{
    [Serializable]
    public class ZaldetroPaymentInfo
    {
        public string item;
        public string name;
        /// <summary>In cents.</summary>
        public string price;
        public string goodsId;
        public string payExtand;
    }

    [Serializable]
    public class ZaldetroOrderInfo
    {
        public string orderId;
        public string item;
        public string goodsId;
    }

    /// <summary>
    /// The calls to the payment service. Each answer arrives on a later frame through ZaldetroPaymentDelegate.Callback,
    /// the entry that the native side calls back into.
    /// </summary>
    public class ZaldetroPayment
    {
        internal static List<ZaldetroPaymentInfo> products = new List<ZaldetroPaymentInfo>();
        /// <summary>The payment that waits for its one answer (0: none); a payment callback answers it.</summary>
        internal static int pendingPayment;
        private static int s_LastPayment;

        public static void SetPayDebugable(bool debugable) { }

        /// <summary>Delivers the product list that the SDK holds: empty unless a product-list callback put products in.</summary>
        public static void GetProductList()
        {
            Player.NextFrame(() => ZaldetroPaymentDelegate.Callback(ZaldetroPaymentDelegate.FLAG_PRODUCT_LIST, 0, JsonConvert.SerializeObject(products)));
        }

        /// <summary>
        /// No payment service takes money here: the payment fails (PAYMENT_ERROR) with the order of this item,
        /// unless a payment callback (a test's own call) answered it first.
        /// </summary>
        public static void CallPay(ZaldetroPaymentInfo paymentInfo)
        {
            var order = new ZaldetroOrderInfo { orderId = "", item = paymentInfo?.item, goodsId = paymentInfo?.goodsId };
            var payment = pendingPayment = ++s_LastPayment;
            Player.NextFrame(() =>
            {
                if (pendingPayment != payment) return;
                ZaldetroPaymentDelegate.Callback((int)ZaldetroConstants.PaymentEvent.PAYMENT_ERROR, 1, JsonConvert.SerializeObject(order));
            });
        }

        /// <summary>There are no missed orders: the miss-order delegate gets null.</summary>
        public static void QuaryMissOrder()
        {
            Player.NextFrame(() => ZaldetroPaymentDelegate.Callback(ZaldetroPaymentDelegate.FLAG_MISS_ORDER, 0, null));
        }
    }

    /// <summary>
    /// The handlers that the game registers, and Callback, which the native side calls (flags above 2000).
    /// Flag = a PaymentEvent value, with the order as JSON in message; FLAG_PRODUCT_LIST, with the list of
    /// ZaldetroPaymentInfo as JSON (the SDK keeps it for GetProductList); FLAG_MISS_ORDER, with the order as JSON or none.
    /// </summary>
    public class ZaldetroPaymentDelegate
    {
        public const int FLAG_PRODUCT_LIST = 2004;
        public const int FLAG_MISS_ORDER = 2005;

        public delegate void PaymentDelegate(ZaldetroConstants.PaymentEvent paymentEvent, ZaldetroOrderInfo orderInfo);
        public delegate void MissOrderDelegate(ZaldetroOrderInfo orderInfo);
        public delegate void ProductListDelegate(List<ZaldetroPaymentInfo> list);

        private static PaymentDelegate s_Payment;
        private static MissOrderDelegate s_MissOrder;
        private static ProductListDelegate s_ProductList;

        public static void setPaymentDelegate(PaymentDelegate action) => s_Payment = action;

        public static void setMissOrderDelegate(MissOrderDelegate action) => s_MissOrder = action;

        public static void setProductListDelegate(ProductListDelegate action) => s_ProductList = action;

        public static void Callback(int flag, int code, string message)
        {
            switch (flag)
            {
                case FLAG_PRODUCT_LIST:
                    ZaldetroPayment.products = string.IsNullOrEmpty(message)
                        ? new List<ZaldetroPaymentInfo>()
                        : JsonConvert.DeserializeObject<List<ZaldetroPaymentInfo>>(message);
                    s_ProductList?.Invoke(new List<ZaldetroPaymentInfo>(ZaldetroPayment.products));
                    break;
                case FLAG_MISS_ORDER:
                    s_MissOrder?.Invoke(ParseOrder(message));
                    break;
                default:
                    ZaldetroPayment.pendingPayment = 0;
                    s_Payment?.Invoke((ZaldetroConstants.PaymentEvent)flag, ParseOrder(message) ?? new ZaldetroOrderInfo());
                    break;
            }
        }

        private static ZaldetroOrderInfo ParseOrder(string message) =>
            string.IsNullOrEmpty(message) ? null : JsonConvert.DeserializeObject<ZaldetroOrderInfo>(message);
    }
}
