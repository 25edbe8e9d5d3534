/*
 * Callbacks for each ad lifecycle event, each taking the AdInfo involved. A failure marks it
 * Failed and may schedule a retry, and a load marks it Loaded and publishes it through LoadedAd. A
 * reward pays out once, and a close runs onClose and requests a fresh load by name. Work that
 * fires game callbacks or sets LoadedAd is posted to Unity's main thread through UniRx.
 */
using Core;
using UniRx;

namespace SDK
{
    public partial class AdAdapter
    {
        public void OnAdFailedToLoad(AdInfo data) // ad fail to load, show error
        {
            Dbg.ErrorT(this, $"OnAdFailedToLoad, data: {data}");
            if (data != null)
            {
                data.status = AdStatus.Failed;
                ErrorReloading(data);
            }
        }

        public void OnAdLoaded(AdInfo data) // ad ready to show
        {
            if (data != null)
            {
                data.status = AdStatus.Loaded;
                
                Scheduler.MainThread.Schedule(() =>
                {
                    AdManager.LoadedAd.Value = data;
                });
            }
        }

        public void OnAdReward(AdInfo data) // receive reward
        {
            if (data != null)
            {
                Scheduler.MainThread.Schedule(data.GiveRewardOnce);
            }
        }
        
        public void OnAdClosed(AdInfo data) // ad is closed, to reload
        {
            if (data != null)
            {
                Scheduler.MainThread.Schedule(data.Close);
                // The reload request is issued at once on the calling thread, while Close only
                // runs later on the main thread.
                AdManager.LoadAd(data.adName, 0);
            }
        }
    }
}
