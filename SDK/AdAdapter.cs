/*
 * Singleton front for ads that forwards calls to an IAdManager, or to a DummyAd when Init was
 * never given one. Readiness checks that fail and load errors both start one delayed reload. Only
 * one reload can be pending at a time; it is held in _reload until its coroutine runs.
 */
using System.Collections;
using Core;
using UnityEngine;
using UniRx;

namespace SDK
{
	public partial class AdAdapter : ClassSingleton<AdAdapter>
	{
		private IAdManager _adManager;
		public IAdManager AdManager
		{
			get
			{
				if (_adManager == null)
				{
					_adManager = new DummyAd();
				}

				return _adManager;
			}
		}

		/// <summary>
		/// Seconds of unscaled real time, so pausing through Time.timeScale does not delay retries.
		/// </summary>
		private const float RetryTime = 10;
		private System.IDisposable _reload;

		private void ReloadAd(int times = 0) 
		{
			// While a reload is pending, further requests are dropped, so repeated failures within
			// the 10 s wait don't stack coroutines.
			if (_reload != null)
			{
				return;
			}

			_reload = Observable.FromCoroutine(() => WaitForReload(times)).Subscribe();
		}

		private IEnumerator WaitForReload(int times)
		{
			yield return new WaitForSecondsRealtime(RetryTime);
			// _reload is cleared before LoadAd, so a failure reported during this load can
			// schedule the next retry.
			_reload?.Dispose();
			_reload = null;
			AdManager.LoadAd(null, times);
		}

		private bool HasSdk()
		{
			return _adManager != null;
		}

		public void Init(IAdManager target)
		{
			_adManager = target;
		}

		public bool IsAdReady(string adName)
		{
			return IsAdReady2Show(adName, out var k);
		}

		public bool IsAdReady2Show(string adName, out AdInfo sdkAd)
		{
			var k = AdManager.IsAdReady2Show(adName, out sdkAd);

			if (!k)
			{
				ReloadAd();
			}

			return k;
		}

		private void ErrorReloading(AdInfo adData)
		{
			if (adData == null)
			{
				return;
			}

			// Retry counts attempts on this AdInfo, so after three no further reload is scheduled
			// for it.
			if (adData.Retry())
			{
				ReloadAd(adData.retryTimes);
			}
		}

		public void ShowAd(string adName)
		{
			if (IsAdReady(adName))
			{
				AdManager.ShowAd(adName);
			}
		}

		public System.IDisposable Subscribe(System.Action<AdInfo> onNext)
		{
			return AdManager.LoadedAd.Subscribe(onNext);
		}
	}

	public enum AdStatus
	{
		Loading,
		Loaded,
		Failed,
		Closed
	}

	public interface IAdManager
	{
		ReactiveProperty<AdInfo> LoadedAd { get; }
		bool IsAdReady2Show(string adName, out AdInfo data);
		void ShowAd(string adName);
		AdInfo LoadAd(string adName, int times);
	}
}
