/*
 * Adapts the Zaldetro rewarded-video API to IAdManager as a singleton. On awake it asks the SDK to
 * cache a video and registers one delegate, which turns each SDK ad event into an AdAdapter call:
 * loaded, rewarded, closed or failed. ShowAd plays the video only when the SDK says one is ready.
 * _openedAd carries the AdInfo from the show-success event to the reward and close events that
 * follow it.
 */
using Core;
using SDK;
using UniRx;

namespace GameCode.SDK
{
    public class ZaldetroAd : ClassSingleton<ZaldetroAd>, IAdManager
    {
        const string AdId = null;
        public ReactiveProperty<AdInfo> LoadedAd { get; } = new ReactiveProperty<AdInfo>();
        private AdInfo _openedAd;

        protected override void OnAwake()
        {
            Zaldetro.Api.ZaldetroAdvert.LoadRewardVideo();
            Zaldetro.Api.ZaldetroAdvert.SetRewardVideoDelegate(RewardVideoDelegate);
        }

        private void RewardVideoDelegate(Zaldetro.Api.ZaldetroConstants.AdEvent adEvent, bool rewarded)
        {
            switch (adEvent)
            {
                case Zaldetro.Api.ZaldetroConstants.AdEvent.ADEVENT_CACHE:
                    LoadedAd.Value = null;
                    break;
                case Zaldetro.Api.ZaldetroConstants.AdEvent.ADEVENT_DISMISS:
                    // The reward callback runs before the close callback, because closing clears
                    // _openedAd and the reward must still see it.
                    if (rewarded)
                    {
                        RewardedVideoAdRewardedEvent();
                    }

                    RewardedVideoAdClosedEvent();
                    break;
                // A show failure is passed over here; only a play error is reported to AdAdapter
                // as a failure.
                case Zaldetro.Api.ZaldetroConstants.AdEvent.ADEVENT_SHOW_FAIL:
                    break;
                case Zaldetro.Api.ZaldetroConstants.AdEvent.ADEVENT_PLAY_ERROR:
                    RewardedVideoAdShowFailedEvent();
                    break;
                case Zaldetro.Api.ZaldetroConstants.AdEvent.ADEVENT_CLICK:
                    UnityEngine.Debug.Log("点击视频⼴告");
                    break;
                case Zaldetro.Api.ZaldetroConstants.AdEvent.ADEVENT_CACHED:
                    AdAdapter.instance.OnAdLoaded(new AdInfo(null));
                    break;
                case Zaldetro.Api.ZaldetroConstants.AdEvent.ADEVENT_SHOW_SUCCESS:
                    RewardedVideoAdOpenedEvent();
                    break;
            }
        }

        public bool IsAdReady2Show(string adName, out AdInfo data)
        {
            data = LoadedAd.Value;
            // Readiness is whatever the SDK reports; the AdInfo handed back is just the current
            // value of LoadedAd.
            return Zaldetro.Api.ZaldetroAdvert.VideoIsReady();
        }

        public void ShowAd(string adName)
        {
            if(IsAdReady2Show(adName, out var adInfo))
            {
                adInfo.adName = adName;
                Zaldetro.Api.ZaldetroAdvert.ShowRewardVideo(adName);
                SdkLoader.instance.LogEvent("WatchVideo");
            }
        }

        public AdInfo LoadAd(string adName, int times)
        {
            return null;
        }

		// 打开视频⼴告
        private void RewardedVideoAdOpenedEvent()
        {
            _openedAd = LoadedAd.Value;
        }

		// 视频⼴告发送奖励
        private void RewardedVideoAdRewardedEvent()
        {
            AdAdapter.instance.OnAdReward(_openedAd);
        }

		// 视频⼴告关闭事件
        private void RewardedVideoAdClosedEvent()
        {
            AdAdapter.instance.OnAdClosed(_openedAd);
            // Cleared so that events after the close carry null rather than the finished ad.
            _openedAd = null;
        }

		// 显示视频⼴告失败
        private void RewardedVideoAdShowFailedEvent()
        {
            AdAdapter.instance.OnAdFailedToLoad(LoadedAd.Value);
        }
    }
}
