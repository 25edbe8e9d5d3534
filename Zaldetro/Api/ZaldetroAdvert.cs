/*
 * Static entry points for ads, feedback, the policy page, splash, account id, word checks and
 * device id. Nearly all of them forward to the ZaldetroForAndroid singleton, and most of those
 * calls do nothing, or return false or 0, when not running on Android. initAdvert has to run
 * first: it initializes the Java SDK and installs the single callback that every native result
 * passes through, split by flag between payment and ad delegates. The delegate setters only hand
 * callbacks to ZaldetroAdvertDelegate.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Zaldetro.Platform;

namespace Zaldetro.Api
{
    /// <summary>
    /// Static façade over ZaldetroForAndroid for ads, plus account, device id and word checks.
    /// </summary>
    public class ZaldetroAdvert
    {

        public static void initAdvert()
        {
            Debug.Log("BrabevoSDK version: 1.1.83");
            // The first getInstance call creates the bridge and registers its proxy listener with
            // Java; setAdListener then gives that proxy the lambda below, which receives every
            // native callback.
            ZaldetroForAndroid.getInstance().initAdVert();

            ZaldetroForAndroid.getInstance().setAdListener((int flag, int code, String errorMsg) =>
             {
                 Debug.Log("unity: flag: " + flag + " resultCode: " + code);
                 if(errorMsg != null && errorMsg.Length > 0) {
                     Debug.Log("unity: message: " + errorMsg);
                 }
                 // Flags above 2000 are treated as payment results and go to
                 // ZaldetroPaymentDelegate with the message. For example, flag 2001 goes there,
                 // while 2000 or lower goes to the ad delegate, which gets no message.
                 if (flag > 2000)
                 {
                     Zaldetro.Api.ZaldetroPaymentDelegate.Callback(flag, code, errorMsg);
                     return;
                 }
                 Zaldetro.Api.ZaldetroAdvertDelegate.Callback(flag, code);
             });
        }

        public static void SetAdDebuggable(bool debug)
        {

        }

        public static void SetRewardVideoDelegate(ZaldetroAdvertDelegate.RewardVideoDelegate action)
        {
            ZaldetroAdvertDelegate.setRewardVideoDelegate(action);
        }

        public static void SetInterstitialDelegate(Zaldetro.Api.ZaldetroAdvertDelegate.InterstitialAdDelegate action)
        {
            Zaldetro.Api.ZaldetroAdvertDelegate.setInterstitialAdDelegate(action);

        }

        public static void OpenFeedback(Dictionary<string, object> attributes)
        {
            ZaldetroForAndroid.getInstance().openFeedback(attributes);
        }

        public static void LoadRewardVideo()
        {
            ZaldetroForAndroid.getInstance().LoadVideoAd();
        }

        /// <summary>
        /// The empty default key is passed to Java showVideo unchanged.
        /// </summary>
        public static void ShowRewardVideo(string placementKey = "")
        {
            ZaldetroForAndroid.getInstance().showVideoAd(placementKey);
        }

        public static Boolean VideoIsReady()
        {
            return ZaldetroForAndroid.getInstance().videoAdIsLoaded();
        }

        public static void LoadInterstitialAd()
        {
            ZaldetroForAndroid.getInstance().loadInterstitialAd();
        }

        public static void ShowInterstitialAd(bool mustShow = false)
        {
            ZaldetroForAndroid.getInstance().showInterstitialAd("");
        }

        public static Boolean InterstitialIsReady()
        {
            Boolean result = false;
            return ZaldetroForAndroid.getInstance().interstitialIsReady();
        }

        /// <summary>
        /// When mustShow is true this returns true without asking Java. Otherwise it asks
        /// canShowInterstitial with a null key, which returns false off Android.
        /// </summary>
        public static Boolean CanShowInterstitial(bool mustShow = false)
        {
            Boolean result = false;
            if (mustShow)
            {
                result = true;
            }
            else
            {
                result = ZaldetroForAndroid.getInstance().canShowInterstitial(null);
            }
            return result;
        }

        /// <summary>
        /// This reaches Java showNativeInterstitial, not the showInterstitialAd path used by
        /// ShowInterstitialAd.
        /// </summary>
        public static void ShowInterstitialImage()
        {
            ZaldetroForAndroid.getInstance().showInterstitialImage();
        }

        public static void ShowNativeImage()
        {
            ZaldetroForAndroid.getInstance().showNativeImage();
        }

        public static void ShowBanner(EsiBannerLocation bannerLocation = EsiBannerLocation.Bottom)
        {
            ZaldetroForAndroid.getInstance().showBanner(bannerLocation);
        }

        public static void HiddenBanner()
        {
            ZaldetroForAndroid.getInstance().hiddenBanner();
        }

        /// <summary>
        /// The height is computed locally rather than queried from Java: one fifth of the screen
        /// width, so a 1080-pixel-wide screen gives 216.
        /// </summary>
        public static int BannerHeight()
        {
            return Screen.width / 5;
        }

        /* native */
        public static void LoadNative()
        {
            ZaldetroForAndroid.getInstance().LoadNative();
        }

        /// <summary>
        /// height and bottom go to Java showNativeAd as plain ints, unchanged.
        /// </summary>
        public static void ShowNative(int height, int bottom)
        {
            ZaldetroForAndroid.getInstance().ShowNative(height, bottom);
        }

        public static void RemoveNative()
        {
            ZaldetroForAndroid.getInstance().RemoveNative();
        }

        /// <summary>
        /// Returns 0 when not on Android.
        /// </summary>
        public static float GetNativeRatio() {
            return ZaldetroForAndroid.getInstance().getNativeRatio();
        }

        public static Boolean NativeIsReady() {
            return ZaldetroForAndroid.getInstance().NativeIsReady();
        }

        /* end */

        public static void ShowPolicyPage()
        {
            ZaldetroForAndroid.getInstance().showPolicyPage();
        }


        /// <summary>
        /// closeSplashAd, setAccountId, GetDeviceId and checkWordsUsable run without the Android
        /// platform check that most other ZaldetroForAndroid methods apply.
        /// </summary>
        public static void CloseSplashAd(Boolean close)
        {
            ZaldetroForAndroid.closeSplashAd(close);
        }

        public static void SetAccountId(string account)
        {
            ZaldetroForAndroid.setAccountId(account);
        }

         /// <summary>
         /// Nothing is returned here; the words are only sent to Java checkSensitiveWords.
         /// </summary>
         public static void CheckWordsUsable(string words)
            {
                ZaldetroForAndroid.getInstance().checkWordsUsable(words);
            }

        /// <summary>
        /// Builds a new dictionary on each call, with the single key "did" holding the Java device
        /// id.
        /// </summary>
        public static Dictionary<string, string> GetDeviceInfo()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("did", ZaldetroForAndroid.GetDeviceId());
            return dict;
        }


    }
}
