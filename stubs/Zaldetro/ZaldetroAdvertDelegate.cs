// Stand-in for the Zaldetro SDK's ad delegates and banner location; only the native side (Android) calls them back.
namespace Zaldetro.Api
{
    public enum EsiBannerLocation
    {
        Bottom = 0,
    }

    /// <summary>
    /// The ad handlers that the game registers, and Callback, which the native side calls (flags up to 2000):
    /// flag = the ad kind (FLAG_*) + the AdEvent value; code is 1 for rewarded / banner shown / words usable, else 0.
    /// </summary>
    public class ZaldetroAdvertDelegate
    {
        public const int FLAG_REWARD_VIDEO = 1000;
        public const int FLAG_INTERSTITIAL = 1100;
        public const int FLAG_NATIVE = 1200;
        public const int FLAG_BANNER = 1300;
        public const int FLAG_SENSITIVE_WORDS = 1400;

        public delegate void RewardVideoDelegate(ZaldetroConstants.AdEvent adEvent, bool rewarded);
        public delegate void InterstitialAdDelegate(ZaldetroConstants.AdEvent adEvent);
        public delegate void NativeAdDelegate(ZaldetroConstants.AdEvent adEvent);
        public delegate void BannerAdDelegate(bool bannerIsShown);
        public delegate void SensitiveWordsDelegate(bool result);

        private static RewardVideoDelegate s_RewardVideo;
        private static InterstitialAdDelegate s_Interstitial;
        private static NativeAdDelegate s_Native;
        private static BannerAdDelegate s_Banner;
        private static SensitiveWordsDelegate s_SensitiveWords;

        public static void setRewardVideoDelegate(RewardVideoDelegate action) => s_RewardVideo = action;

        public static void setInterstitialAdDelegate(InterstitialAdDelegate action) => s_Interstitial = action;

        public static void setNativeAdDelegate(NativeAdDelegate action) => s_Native = action;

        public static void setBannerAdDelegate(BannerAdDelegate action) => s_Banner = action;

        public static void setSensitiveWordsDelegate(SensitiveWordsDelegate action) => s_SensitiveWords = action;

        public static void Callback(int flag, int code)
        {
            var adEvent = (ZaldetroConstants.AdEvent)(flag % 100);
            switch (flag - flag % 100)
            {
                case FLAG_REWARD_VIDEO:
                    s_RewardVideo?.Invoke(adEvent, code == 1);
                    break;
                case FLAG_INTERSTITIAL:
                    s_Interstitial?.Invoke(adEvent);
                    break;
                case FLAG_NATIVE:
                    s_Native?.Invoke(adEvent);
                    break;
                case FLAG_BANNER:
                    s_Banner?.Invoke(code == 1);
                    break;
                case FLAG_SENSITIVE_WORDS:
                    s_SensitiveWords?.Invoke(code == 1);
                    break;
            }
        }
    }
}
