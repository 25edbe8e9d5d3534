/*
 * IAdManager with no ad network behind it that reports ready for any name. Every call returns one
 * lazily created AdInfo, which is also published as the loaded ad at construction. ShowAd pays its
 * reward at once.
 */
using UniRx;

namespace SDK
{
	public class DummyAd : IAdManager
	{
		private AdInfo _dummyAd;
		private AdInfo GetDummyAd
		{
			get
			{
				if (_dummyAd == null)
				{
					_dummyAd = new AdInfo(adId: "DummyAdId");
				}

				return _dummyAd;
			}
		}

		public ReactiveProperty<AdInfo> LoadedAd { get; } = new ReactiveProperty<AdInfo>();
		public DummyAd()
		{
			LoadedAd.Value = GetDummyAd;
		}

		public bool IsAdReady2Show(string adName, out AdInfo data)
		{
			data = GetDummyAd;
			return true;
		}

		public void ShowAd(string adName)
		{
			GetDummyAd?.GiveRewardOnce();
		}

		public AdInfo LoadAd(string adName, int times)
		{
			return GetDummyAd;
		}
	}
}
