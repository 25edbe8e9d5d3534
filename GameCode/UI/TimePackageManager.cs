/*
 * Keeps Current pointing at the time-limited store package that is currently on offer, or null. An
 * offer exists only when an Id is set and not yet purchased, EndTime parses to a later server
 * time, and that store entry is a TimePackage. Current is recomputed on SetId, SetEndTime and
 * every purchase update, and again by a real-time wait that ends when the offer expires.
 * TimePackageInfo keeps the remaining time at creation and counts it down against real time.
 */
using System;
using System.Collections;
using Config;
using Core;
using GameCode.Data;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameCode.UI
{
    public class TimePackageManager : ClassSingleton<TimePackageManager>
    {
        private CompositeDisposable _destroyDisposer;
        private IDisposable _waitCurrentDisposer;
        public ReactiveProperty<TimePackageInfo> Current { get; set; }
        public string Id { get; set; }
        public string EndTime { get; set; }
        public bool IsValid => Current.Value != null;

        public void SetId(string id)
        {
            Id = id;
            UpdateCurrent();
        }
        
        public void SetEndTime(string end)
        {
            EndTime = end;
            UpdateCurrent();
        }

        protected override void OnAwake()
        {
            _destroyDisposer = new CompositeDisposable();
            Current = new ReactiveProperty<TimePackageInfo>();
            // A purchase of the package makes FindActiveConfig return null, so the offer
            // disappears straight away.
            PurchaseData.PurchaseUpdate.Subscribe(_ =>
            {
                UpdateCurrent();
            }).AddTo(_destroyDisposer);
            UpdateCurrent();
        }

        protected override void OnDestroy()
        {
            _destroyDisposer?.Dispose();
            _waitCurrentDisposer?.Dispose();
        }

        private void UpdateCurrent()
        {
            ConfigStore.Data config = FindActiveConfig(out TimeSpan t);
            if (config != null)
            {
                Current.Value = new TimePackageInfo()
                {
                    config = config,
                    timeLeft = t,
                };
                // Only one expiry wait runs per active offer; the previous one is disposed before
                // a new one starts.
                _waitCurrentDisposer?.Dispose();
                _waitCurrentDisposer = Observable.FromCoroutine(WaitForCurrentEnd).Subscribe(); 
                return;
            }

            Current.Value = null;
        }

        private IEnumerator WaitForCurrentEnd()
        {
            if (IsValid)
            {
                // Rounding up waits past the end. For example, 90.2 s left waits 91 s, so the
                // recomputation sees a non-positive time left and clears Current.
                yield return new WaitForSecondsRealtime(Mathf.CeilToInt((float)Current.Value.timeLeft.TotalSeconds));
                UpdateCurrent();
            }
        }

        private ConfigStore.Data FindActiveConfig(out TimeSpan timeLeft)
        {
            timeLeft = TimeSpan.Zero;
            if (string.IsNullOrEmpty(Id))
                return null;
            if (PurchaseData.HasPurchased(Id))
                return null;
            if (EndTime == null)
                return null;
 
            DateTime currentTime = Game.GetServerDateTime();
            // DateTime.TryParse uses the current culture's formats, and a string it cannot read is
            // logged and yields no offer.
            if (DateTime.TryParse(EndTime, out DateTime endTime))
            {
                timeLeft = endTime - currentTime;
                if (timeLeft > TimeSpan.Zero)
                {
                    ConfigStore.Data config = ConfigStore.FindOfStoreId(Id);
                    if (config != null && config.itemType == StoreItemType.TimePackage)
                    {
                        return config;
                    }
                }
            }
            else
            {
                Dbg.ErrorT(this, $"ParseEndTime: {EndTime}");
            }

            return null;
        }
    }
    
    public class TimePackageInfo
    {
        private readonly float _startTime;
        public TimeSpan timeLeft;
        public ConfigStore.Data config;
        /// <summary>
        /// Time elapsed since construction is taken off the stored span. Created with 120 s, it
        /// reports 90 s thirty real seconds later, and it goes negative after the end.
        /// </summary>
        public TimeSpan TimeLeft => timeLeft - TimeSpan.FromSeconds(Time.realtimeSinceStartup - _startTime);

        public TimePackageInfo()
        {
            _startTime = Time.realtimeSinceStartup;
        }
    }
}
