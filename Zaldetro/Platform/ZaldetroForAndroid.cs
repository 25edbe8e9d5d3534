/*
 * A singleton bridge to the same Java class, covering ads, payments, splash, device id, account id
 * and word checks. On first use, getInstance creates the Java handle and registers a
 * ListenerAdapter proxy so Java can call back into Unity; setAdListener installs the C# action
 * that the proxy invokes. Most instance methods call Java only on Android and otherwise do nothing
 * or return false or 0. The static pay, splash, device and account helpers and checkWordsUsable
 * have no such check.
 */
using UnityEngine;
using System;

namespace Zaldetro.Platform
{
    public class ZaldetroForAndroid
    {
        private static ZaldetroForAndroid Instance;
        /// <summary>
        /// The proxy registered with Java. Its receiveAdAction stays null until setAdListener runs.
        /// </summary>
        private ListenerAdapter listenerAdapter;
        private AndroidJavaObject javaObject;
        /// <summary>
        /// The first call builds the instance, creates the adapter and passes it to Java
        /// setAndroidListener; every later call returns that same instance.
        /// </summary>
        public static ZaldetroForAndroid getInstance()
        {
            if (Instance == null)
            {
                Instance = new ZaldetroForAndroid();
                Instance.listenerAdapter = new ListenerAdapter();
                Instance.javaObject.Call("setAndroidListener", Instance.listenerAdapter);
            }
            return Instance;
        }

        private ZaldetroForAndroid()
        {
            javaObject = new AndroidJavaClass("com.zaldetro.common.BrabevoGamingSDKBridge").CallStatic<AndroidJavaObject>("getInstance");
        }


        public void initAdVert()
        {
            // The using block disposes the UnityPlayer class handle afterward; currentActivity is
            // fetched before the platform check.
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                //先判定平台，再初始化
                if (Application.platform == RuntimePlatform.Android)
                {

                    Debug.Log("unity: initSDK " + jo);
                    // Passes the current activity plus the app id and key from ZaldetroConfig to
                    // Java initSDK.
                    javaObject.Call("initSDK", jo,
                                    Zaldetro.Api.ZaldetroConfig.getAPPID(), Zaldetro.Api.ZaldetroConfig.getAPPKEY());
                }
                else
                {
                    Debug.Log("yoloosdk: is not android platform");
                }
                //第三方预加载
                string unity_splashKey = Zaldetro.Api.ZaldetroConfig.getIdForSplash();
                // The splash id is sent only if it is non-empty and not the literal "xxx". This
                // runs even off Android, and a null id would throw at Length.
                if (unity_splashKey.Length > 0 && !unity_splashKey.Equals("xxx"))
                {
                    javaObject.Call("setSplashPlacementId", unity_splashKey);
                }
            }
        }


        public void openFeedback(System.Collections.Generic.Dictionary<string, object> attributes)
        {

            if (Application.platform == RuntimePlatform.Android)
            {
                // Serializes before the null check, so a null attributes always ends up sent as an
                // empty string.
                string text = Zaldetro.Api.JSONObject.Serialize(attributes);
                if (attributes == null)
                {
                    text = "";
                }
                javaObject.Call("goFeedbackActivity", text);
            }
        }

        public void LoadVideoAd()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                Debug.Log("unity: loadVideoAd");
                javaObject.Call("loadVideoAd");
            }
        }

        public void showVideoAd(string placementKey)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                javaObject.Call("showVideo", placementKey);
            }
        }

        public bool videoAdIsLoaded()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return javaObject.Call<bool>("videoIsReady");
            }
            return false;
        }

        public void loadInterstitialAd()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                javaObject.Call("loadInterstitialAd");
            }
        }

        public void showInterstitialAd(string placementKey)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                javaObject.Call("showInterstitialAd", placementKey);
            }
        }

        public bool interstitialIsReady()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return javaObject.Call<bool>("interstitialIsReady");
            }
            return false;
        }

        /// <summary>
        /// key may be null, which is what ZaldetroAdvert passes.
        /// </summary>
        public bool canShowInterstitial(string key)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return javaObject.Call<bool>("canShowInterstitial", key);
            }

            return false;
        }

        public void showInterstitialImage()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                javaObject.Call("showNativeInterstitial");
            }
        }

        public void showNativeImage()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                javaObject.Call("showNativeImage");
            }
        }

        public void showPolicyPage()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                javaObject.Call("showPolicyPage");
            }
        }

        /// <summary>
        /// Must follow getInstance, which creates listenerAdapter; calling again replaces the
        /// earlier action.
        /// </summary>
        public void setAdListener(System.Action<int, int, string> action)
        {
            this.listenerAdapter.receiveAdAction = action;
        }

        /// <summary>
        /// A Java proxy implementing com.zaldetro.common.AndroidListener. AndroidJavaProxy
        /// dispatches Java calls to methods by name, so onCallbackAdToUnity does not need to be
        /// public.
        /// </summary>
        private class ListenerAdapter : AndroidJavaProxy
        {

            public Action<int, int, string> receiveAdAction = null;
            public ListenerAdapter() : base("com.zaldetro.common.AndroidListener") { }
            void onCallbackAdToUnity(int flag, int code, String errorMsg)
            {
                // The action is invoked without a null check, so setAdListener must run before
                // Java sends any callback.
                receiveAdAction(flag, code, errorMsg);
            }

        }

        /* pay methods */

        public static void setPayDebugable(bool debugable)
        {

        }


        /// <summary>
        /// Nothing is returned; Java getProducts is called on the shared bridge instance.
        /// </summary>
        public static void getProductList()
        {
            Zaldetro.Platform.ZaldetroForAndroid.getInstance().javaObject.Call("getProducts");
        }

        public static void callPay(Zaldetro.Api.ZaldetroPaymentInfo paymentInfo)
        {
            // goodsId must be an integer string, for example "1001" becomes 1001; int.Parse throws
            // otherwise. A null or empty payExtand is sent as "".
            int item = int.Parse(paymentInfo.goodsId);
            string cp_payExtend = "";
            if (!string.IsNullOrEmpty(paymentInfo.payExtand))
            {
                cp_payExtend = paymentInfo.payExtand;
            }
            Zaldetro.Platform.ZaldetroForAndroid.getInstance().javaObject.Call("payNow", item, cp_payExtend);
        }

        public static void checkOrder()
        {
            Zaldetro.Platform.ZaldetroForAndroid.getInstance().javaObject.Call("checkOrder");
        }

        /* end */


        /* splash */
        public static void closeSplashAd(bool close)
        {
            Zaldetro.Platform.ZaldetroForAndroid.getInstance().javaObject.Call("closeSplashAd", close);
        }

        /* end */

        /* device id */
        public static string GetDeviceId()
        {
            // Returns the Java getDeviceId string, with no platform check.
            return Zaldetro.Platform.ZaldetroForAndroid.getInstance().javaObject.Call<string>("getDeviceId");
        }
        /* end */

        /* account id */
        public static void setAccountId(string account)
        {
            Debug.Log("unity: setaccountid: " + account);
            // A static Java call that does not go through the instance.
            new AndroidJavaClass("com.zaldetro.common.BrabevoGamingSDKBridge").CallStatic("setAccountId", account);
        }
        /* end */

        /* check words */
        public void checkWordsUsable(string words)
        {
            Debug.Log("unity: checkWordsUsable: " + words);
            // Uses getInstance() rather than this; both refer to the same single instance.
            getInstance().javaObject.Call("checkSensitiveWords", words);
        }

        /* end */


        /* banner */

        public void showBanner(Zaldetro.Api.EsiBannerLocation bannerLocation)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                // The enum value is sent as its integer.
                javaObject.Call("showBanner", (int)bannerLocation);
            }
        }

        public void hiddenBanner()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                javaObject.Call("hiddenBanner");
            }
        }

        /* end */

        /* native */
        public void LoadNative()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                javaObject.Call("loadNative");
            }
        }

        public void ShowNative(int height, int bottom)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                javaObject.Call("showNativeAd", height, bottom);
            }
        }

        public bool NativeIsReady()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return javaObject.Call<bool>("nativeIsReady");
            }
            return false;
        }

        public void RemoveNative()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                javaObject.Call("removeNativeAd");
            }
        }

        /// <summary>
        /// Returns 0.0 off Android; ZaldetroAdvert.GetNativeRatio passes this value through
        /// unchanged.
        /// </summary>
        public float getNativeRatio()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return javaObject.Call<float>("getNativeRatio");
            }
            return 0.0f;
        }
        /* end */

    }
}
