/*
 * A MonoBehaviour driving test actions against the SDK. Start initializes it, registers the
 * payment, missed-order, product-list, word-check, banner and native delegates, then loads a
 * native ad and shows a banner. The public parameterless methods trigger ad loads and shows,
 * analytics calls, product queries, payment and word checks. The static productList is the shared
 * state: ProductListDelegate fills it after OnShowPolicy requests products, and Pay and the
 * payment-success branch read it, so the product list must arrive before either runs. The
 * delegates mostly just log.
 */
using System;
using System.Collections.Generic;
using Zaldetro.Api;
using Zaldetro.Analytics;
using Zaldetro.Platform;
using UnityEngine;
using UnityEngine.UI;

public class EsiManagerScript : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance. It stays null until ProductListDelegate runs, and
    /// Pay, findInfo and PaymentDelegate all index into it.
    /// </summary>
    private static List<ZaldetroPaymentInfo> productList;
    // Start is called before the first frame update
    void Start()
    {
        ZaldetroSDK.setLogDebug(true);
        ZaldetroSDK.initSDK();
        // Sends guide step "1_initsdk" right after init; later handlers send "2_loadreward" and
        // "3_showreward".
        ZaldetroAnalytics.SetUserGuideByStep("1_initsdk");

        // Registered in Start so the callbacks are in place before any later product query,
        // purchase or order check is made.
        ZaldetroPaymentDelegate.setPaymentDelegate(PaymentDelegate);
        ZaldetroPaymentDelegate.setMissOrderDelegate(MissOrderDelegate);
        ZaldetroPaymentDelegate.setProductListDelegate(ProductListDelegate);
        ZaldetroAdvertDelegate.setSensitiveWordsDelegate(CheckWordsDelegate);
        ZaldetroAdvertDelegate.setBannerAdDelegate(BannerAdDelegate);
        ZaldetroAdvertDelegate.setNativeAdDelegate(NativeAdDelegate);
        // SetPayDebugable reaches an empty static method in ZaldetroForAndroid on this path, so
        // this call has no effect.
        ZaldetroPayment.SetPayDebugable(true);
        
        Dictionary<string, string> deviceInfo = ZaldetroAdvert.GetDeviceInfo();
        Debug.Log("unity: deviceInfo " + deviceInfo.ToString());

        // Loads a native ad and requests a banner at the default bottom location at startup;
        // results come back through NativeAdDelegate and BannerAdDelegate.
        ZaldetroAdvert.LoadNative();
        ZaldetroAdvert.ShowBanner();
    }

    // Update is called once per frame
    void Update()
    {


    }

    void OnApplicationPause(bool pause)
    {
        Debug.Log("unity: pause" + pause);
    }

    /// <summary>
    /// The load is issued first and RewardVideoDelegate is registered right after; its results only
    /// produce log lines.
    /// </summary>
    public void OnLoadRewardAd() {
        ZaldetroAdvert.LoadRewardVideo();
        ZaldetroAdvert.SetRewardVideoDelegate(RewardVideoDelegate);
    }

    public void UserGuideByStep() {
        ZaldetroAnalytics.SetUserGuideByStep("2_loadreward");
    }

    /// <summary>
    /// Logs four of the ad event kinds; any other value passes through the switch without effect.
    /// </summary>
    private void RewardVideoDelegate(ZaldetroConstants.AdEvent adEvent, bool rewarded) {
       
        switch(adEvent) {
            case ZaldetroConstants.AdEvent.ADEVENT_CACHED:   
                Debug.Log("unity: ad loaded");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_SHOW_SUCCESS:
                Debug.Log("unity: ad shown");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_SHOW_FAIL:
                  Debug.Log("unity: play failed");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_DISMISS:
                  Debug.Log("unity: ad close"); 
                break;
        }
    }

    /// <summary>
    /// Shows with the placement key "test", then sends guide step "3_showreward" whether or not the
    /// ad appears.
    /// </summary>
    public void OnShowRewardAd() {
        ZaldetroAdvert.ShowRewardVideo("test");  
        ZaldetroAnalytics.SetUserGuideByStep("3_showreward");
    }

    public void OnLoadInterstitial() {
         Debug.Log("unity: load interstitial"); 
         ZaldetroAdvert.LoadInterstitialAd(); 
         ZaldetroAdvert.SetInterstitialDelegate(InterstitialDelegate);
    }

    private void InterstitialDelegate(ZaldetroConstants.AdEvent adEvent) {
        switch(adEvent) {
            case ZaldetroConstants.AdEvent.ADEVENT_CACHED:   
                Debug.Log("unity: interstitial ad loaded");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_SHOW_SUCCESS:
                Debug.Log("unity: interstitial ad shown");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_DISMISS:
                  Debug.Log("unity: interstitial ad close");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_LOAD_FAIL:
                  Debug.Log("unity: interstitial ad load failed");
                break;
        }
    }

    private void BannerAdDelegate(bool bannerIsShown) {
      Debug.Log("unity: bannerIsShown: " + bannerIsShown);  
    }

    /// <summary>
    /// ShowInterstitialImage ends in Java showNativeInterstitial rather than showInterstitialAd.
    /// </summary>
    public void OnShowInterstitial() { 
         ZaldetroAdvert.ShowInterstitialImage();
    }

    /// <summary>
    /// Handles six event kinds, more than the reward and interstitial handlers.
    /// </summary>
    public void NativeAdDelegate(ZaldetroConstants.AdEvent adEvent) {
        switch(adEvent) {
            case ZaldetroConstants.AdEvent.ADEVENT_CACHED:   
                Debug.Log("unity: native ad loaded");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_SHOW_SUCCESS:
                Debug.Log("unity: native ad shown");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_DISMISS:
                  Debug.Log("unity: native ad close");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_LOAD_FAIL:
                  Debug.Log("unity: native ad load failed");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_SHOW_FAIL:
                  Debug.Log("unity: native ad show failed");
                break;
            case ZaldetroConstants.AdEvent.ADEVENT_CLICK:
                  Debug.Log("unity: native ad clicked");
                break;
        }
    }

    /// <summary>
    /// Sends fixed test values: level 12 here, and level "1" for start, finish and fail below.
    /// </summary>
    public void OnUserLevelUp() {
        Debug.Log("unity: OnUserLevelUp");
        ZaldetroAnalytics.SetUserLevel(12);
    }

    public void OnLevelStart() {
          Debug.Log("unity: OnLevelStart");
        ZaldetroAnalytics.StartLevel("1");
    }

    public void OnLevelFinished() {
           Debug.Log("unity: OnLevelFinished");
        ZaldetroAnalytics.FinishLevel("1");
    }

    public void OnLevelFailed() {
           Debug.Log("unity: OnLevelFailed");
        ZaldetroAnalytics.FailLevel("1");
    }

    public void OnEvent() {
             Debug.Log("unity: OnUserLevelUp");
        ZaldetroAnalytics.Event("test_event");
    }

    /// <summary>
    /// Despite the name, this requests the product list; the result reaches ProductListDelegate,
    /// which stores it in productList.
    /// </summary>
    public void OnShowPolicy() {
         ZaldetroPayment.GetProductList();
    }

    /// <summary>
    /// Always buys the first product. ProductListDelegate must already have stored a non-empty
    /// list, or productList[0] throws.
    /// </summary>
    public void Pay() {
        Debug.Log("unity: pay");
        var itemName = productList[0].item;
        ZaldetroPayment.CallPay(productList[0]);
    }

    /// <summary>
    /// Linear search by item name that returns the first match, or null when nothing matches. A
    /// null itemName throws at Equals.
    /// </summary>
    private ZaldetroPaymentInfo findInfo(string itemName) {
        ZaldetroPaymentInfo info = null;
          for(int i = 0; i < productList.Count; i++) {
            var destInfo = productList[i];
            Debug.Log("unity: itemName: " + itemName + " " + destInfo.item);
            if(itemName.Equals(destInfo.item)) {
                info = destInfo;
                Debug.Log("unity: find it");
                break;
            }
        }
        return info;
    }

    /// <summary>
    /// On success, walks productList and logs the local product whose goodsId matches the order.
    /// Cancel and error only log.
    /// </summary>
    private void PaymentDelegate(ZaldetroConstants.PaymentEvent paymentEvent, ZaldetroOrderInfo orderInfo) {
        switch(paymentEvent) {
            case ZaldetroConstants.PaymentEvent.PAYMENT_SUCCESS:
               Debug.Log("unity: pay success " + orderInfo.item);
                //检查订单和本地订单，成功可以关闭订单
                for(int i =0; i< productList.Count; i++) {
                    var info = productList[i];
                    if(info.goodsId.Equals(orderInfo.goodsId)) {
                        Debug.Log("unity: game's goodsId " + info.item);
                    }
                }
                break;
            case ZaldetroConstants.PaymentEvent.PAYMENT_CANCEL:
                  Debug.Log("unity: 支付取消");
                break;
            case ZaldetroConstants.PaymentEvent.PAYMENT_ERROR:
                  Debug.Log("unity: 支付失败");
                break;
        }
 
    }

    /// <summary>
    /// Asks for missed orders; the answer arrives in MissOrderDelegate.
    /// </summary>
    public void QuaryMissOrder() {
         ZaldetroPayment.QuaryMissOrder();
    }

     /// <summary>
     /// A null orderInfo means there is no pending order and is logged as such.
     /// </summary>
     private void MissOrderDelegate(ZaldetroOrderInfo orderInfo) {
        if(orderInfo == null) {
             Debug.Log("unity: just now not pay");
        } else {
            Debug.Log("Zaldetro---MissOrderDelegate:-----" + orderInfo.item);
            Debug.Log("unity: just now pay info: " + orderInfo.goodsId);
        }
    }

     /// <summary>
     /// Replaces the shared list. Reading list[0] throws if the list is empty.
     /// </summary>
     private void ProductListDelegate(List<ZaldetroPaymentInfo> list) {
          productList = list;
         Debug.Log("Zaldetro------PaymentDelegate--ProductListDelegate:-----" + list[0].name);
     }

    public void CheckWordsUsable() {
       // GameObject.Find returns null when "Canvas/wordTF" is missing, and GetComponent would then
       // throw.
       string input =  GameObject.Find("Canvas/wordTF").GetComponent<InputField>().text;
       Debug.Log("unity: input words" + input);
       ZaldetroAdvert.CheckWordsUsable(input);
    }

    /// <summary>
    /// ShowBanner shows a native image, while HiddenBanner hides both the banner and the native ad.
    /// </summary>
    public void ShowBanner() {
         ZaldetroAdvert.ShowNativeImage();
    }

    public void HiddenBanner() {
         ZaldetroAdvert.HiddenBanner();
         ZaldetroAdvert.RemoveNative();
    }

    /// <summary>
    /// On a true result, sets the account id to the fixed string "word".
    /// </summary>
    private void CheckWordsDelegate(bool result) {
        Debug.Log("unity: words result: " + result);
        if(result) {
                  string input =  GameObject.Find("Canvas/wordTF").GetComponent<InputField>().text;
                  ZaldetroAdvert.SetAccountId("word");
            }
    }


}
