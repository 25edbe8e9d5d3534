/*
 * Per-ad state with its ids, status, error text, a retry counter capped at three and optional
 * callbacks for opening, reward and close.
 */
using System;

namespace SDK
{
    public class AdInfo
    {
        public string adId;
        public string adName;
        public string error;
        
        public Action onOpening;
        public Action onReward;
        public Action onClose;
        public Action onError;

        private const int RetryTimes = 3;
        public int retryTimes;
        
        public AdStatus status;
        public bool IsLoading => status == AdStatus.Loading;
        /// <summary>
        /// A non-empty error makes an ad count as failed even while its status is Loaded.
        /// </summary>
        public bool IsFailed => status == AdStatus.Failed || HasError();
        public bool IsLoaded => status == AdStatus.Loaded;

        public AdInfo(string adId)
        {
            this.adId = adId;
            status = AdStatus.Loading;
        }

        /// <summary>
        /// Starting from 0, the first three calls return true and raise retryTimes to 1, 2 and 3.
        /// The fourth returns false and leaves it at 3.
        /// </summary>
        public bool Retry()
        {
            if (retryTimes >= RetryTimes)
            {
                return false;
            }
            
            retryTimes += 1;
            return true;
        }

        public bool HasError()
        {
            return !string.IsNullOrEmpty(error);
        }

        public void GiveRewardOnce()
        {
            onReward?.Invoke();
            // Clearing the delegate makes later calls do nothing until onReward is assigned again.
            onReward = null;
        }

        public override string ToString()
        {
            return $"Ad: {adId}, Name: {adName}, Times: {retryTimes}";
        }

        public void Close()
        {
            onClose?.Invoke();
        }

        public void Opening()
        {
            onOpening?.Invoke();
        }
    }
}
