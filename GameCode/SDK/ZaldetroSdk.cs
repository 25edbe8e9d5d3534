/*
 * Implements the SDK adapter on the Zaldetro service and installs itself as SdkLoader's adapter
 * after the first scene loads. During loading it initializes the SDK, purchasing and ads, and it
 * sends analytics for game entry, level start and finish, loading tasks and custom events. Remote
 * config drives the lucky-draw feature flag and the time package. IsUserLinked always returns
 * false, GetConfigValue returns the default, and sign-in, store link and revenue hooks have empty
 * bodies.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BehaviorDesigner.Runtime;
using Config;
using Core;
using Zaldetro.Api;
using Zaldetro.Analytics;
using GameCode.Data;
using GameCode.UI;
using SDK;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.SDK
{
    /// <summary>
    /// Adapter that routes the game's SDK hooks to the Zaldetro service; many hooks are left as
    /// no-ops so the game runs with defaults.
    /// </summary>
    public class ZaldetroSdk : ClassSingleton<ZaldetroSdk>, ISdkAdapter
    {
        /// <summary>
        /// Remote-config keys; ReplaceRemoteConfig reads the lucky-draw and time-package keys.
        /// </summary>
        private const string RemoteConfigKeyVersion = "version";
        private const string RemoteConfigKeyActivityBaseTime = "activity_base_time";
        private const string RemoteConfigKeySyncDisable = "sync_disable";
        private const string RemoteConfigKeyAnnouncement = "announcement";
        private const string RemoteConfigKeyTimePackage = "time_package_id";
        private const string RemoteConfigKeyTimePackageEnd = "time_package_end";
        private const string RemoteConfigKeyLuckyDraw = "lucky_draw";

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void InitializeOnLoad()
        {
            // Replaces the DummySdk that SdkLoader.Adapter would otherwise create on first read.
            SdkLoader.Adapter = instance;
        }

        #region 初始化Sdk

        public void OnLoading(List<Action<GameLoading>> loadings)
        {
            ZaldetroSDK.initSDK();
            PurchasingManager.instance.Init();
            AdAdapter.instance.Init(ZaldetroAd.instance);
            // LoadingSdk is queued for the loader to run rather than being called here.
            loadings.Add(LoadingSdk);
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            
        }

        public void OnGuideBegin(string guideId)
        {
            
        }

        public void OnGuideCompleted(string guideId)
        {
            
        }

        public void OnStart()
        {
            UIManager.instance.OverwriteLocation<UISetting>("UISetting_Zaldetro");
            ZaldetroAnalytics.OnEnterGame();
            
            // Reports the hotel as a finished level whenever the star count reaches
            // ConfigMap.MaxStarLevel or more.
            HotelData.Data.stars.Subscribe(star =>
            {
                if (star >= ConfigMap.MaxStarLevel)
                {
                    ZaldetroAnalytics.FinishLevel(HotelData.HotelId.ToString());
                }
            });
        }

        

        public bool IsUserLinked()
        {
            // Always false, so SdkLoader's link prompt depends only on the hotel and its room
            // count.
            return false;
        }

        public T GetConfigValue<T>(string key)
        {
            return default;
        }

        public void SyncDataBeforeLoadingMapData(GameLoading loading)
        {
        }

        private void LoadingSdk(GameLoading loading)
        {
            // Sends the start and end of every loading task as analytics events named with the
            // task name.
            loading.TaskStart += task =>
            {
                LogEvent($"加载开始{task?.taskName}");
            };
            loading.TaskDone += task =>
            {
                LogEvent($"加载完成{task?.taskName}");
            };
            
            loading.AddTask<FakeTimeWork>("LoadingSDK", 0.5f, lw =>
            {
                // FetchDataAsync returns a completed task, so this step finishes at once; the
                // timeout is 30 s.
                lw.AsTask(OnConnectServer());
                lw.timeout = 30f;
            });
        }

        private void SetFirebaseUserSavePath()
        {
        }

        #endregion
        
        public void StartRating(Action<bool> onResult)
        {
            ZaldetroAdvert.OpenFeedback(null);
            // Reports success right after opening the feedback page, without waiting for the user.
            onResult?.Invoke(true);
        }

        #region 地图

        public void OnMapInit()
        {
            Telecaster.instance.Register<HotelData>("NewHotel", data =>
            {
                // Starts an analytics level with the new hotel's id each time a NewHotel message
                // arrives.
                ZaldetroAnalytics.StartLevel(data.Id.ToString() ?? "");
            });
            PurchasingManager.instance.Init();
        }

        private void ShowAnnouncement(string announcement)
        {
            if (string.IsNullOrEmpty(announcement))
            {
                return;
            }
            
            // Loading is paused while the announcement shows and resumes when it closes, provided
            // a loader exists when the dialog opens.
            if (GameLoading.IsActive)
            {
                GameLoading.instance.Status = LoadingStatus.Pause;
            }
            
            UIMessage.ShowAsSingle(announcement, null, message =>
            {
                if (!GameLoading.instance)
                {
                    return;
                }
                message.SubscribeStatus(UIStatus.Closed,  () =>
                {
                    GameLoading.instance.Status = LoadingStatus.Loading;
                });
            });
        }
        #endregion
        
        #region 请求服务器加载参数

        private Task OnConnectServer()
        {
            return FetchDataAsync(); 
        }

        private Task FetchDataAsync()
        {
            return Task.CompletedTask;
        }
        #endregion

        public void ReplaceRemoteConfig()
        {
            // Defaults to "false". A non-empty value other than true or false makes bool.Parse
            // throw.
            var luckyDrawValue = ZaldetroAnalytics.ConfigValueForKey(RemoteConfigKeyLuckyDraw, "false");
            if (!string.IsNullOrEmpty(luckyDrawValue))
            {
                FeatureManager.instance.EnableFeature(RemoteConfigKeyLuckyDraw, bool.Parse(luckyDrawValue));
            }
            else
            {
                FeatureManager.instance.EnableFeature(RemoteConfigKeyLuckyDraw, false);
            }
            // Missing keys pass null to the time package manager.
            TimePackageManager.instance.SetId(ZaldetroAnalytics.ConfigValueForKey(RemoteConfigKeyTimePackage, null));
            TimePackageManager.instance.SetEndTime(ZaldetroAnalytics.ConfigValueForKey(RemoteConfigKeyTimePackageEnd, null));
        }
        
        public void OnSignInUser(string userId, bool newUser)
        {
        }
        

        public void LogEvent(string eventName)
        {
            ZaldetroAnalytics.Event(eventName);
        }

        public void OpenStoreUrl()
        {
            
        }
        
        public void TrackRevenue(string id, double amount, string currency, string transactionId)
        {
           
        }
        
    }
}
