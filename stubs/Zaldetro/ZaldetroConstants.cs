// Stand-in for the Zaldetro SDK's event constants (ad and payment events that its delegates report).
namespace Zaldetro.Api
{
    public class ZaldetroConstants
    {
        /// <summary>An ad event; the native flag of an ad callback carries it as flag % 100.</summary>
        public enum AdEvent
        {
            ADEVENT_CACHE = 1,
            ADEVENT_CACHED = 2,
            ADEVENT_LOAD_FAIL = 3,
            ADEVENT_SHOW_SUCCESS = 4,
            ADEVENT_SHOW_FAIL = 5,
            ADEVENT_PLAY_ERROR = 6,
            ADEVENT_CLICK = 7,
            ADEVENT_DISMISS = 8,
        }

        /// <summary>A payment result; its value is the native flag (above 2000, the payment range).</summary>
        public enum PaymentEvent
        {
            PAYMENT_SUCCESS = 2001,
            PAYMENT_CANCEL = 2002,
            PAYMENT_ERROR = 2003,
        }
    }
}
