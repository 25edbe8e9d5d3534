/*
 * Shows one advertisement option at a time. Each Select* toggle handler, when its toggle turns on,
 * loads that ad type's config into the texts and remembers it, and the start and stop handlers act
 * on the remembered config through HotelManager. The start price shows or the stop button shows
 * depending on whether the hotel's running ad type matches the selected one. After a start or stop
 * completes, the remembered tag toggle is set on again.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace GameCode.UI;

public class UIAdvertisement : MonoBehaviour
{	
#pragma warning disable CS8618 // Non-nullable field must contain a value.
	public Text people;

	public LocalizedString peopleString;
	
	public Text hourCost;

	public LocalizedString hourCostString;
	
	public Text title;
	
	public Text description;
	
	public Text startPrice;
	
	public GameObject stopButton;

	private Toggle? _currTag;

	private Config.ConfigAd.Data? _currAdConfig;

	public void OnStart()
	{
		// Falls back to the first Toggle among the children when no tag has been chosen yet;
		// SelectTag replaces it when another toggle is picked.
		if (_currTag == null) _currTag = GetComponentInChildren<Toggle>();
		UITool.SetToggle(_currTag, true);
	}
	
	public void OnClickStartAd()
	{
		// Does nothing until SelectAd has run at least once, since the config is only stored
		// there.
		if (_currAdConfig != null)
			Core.Singleton<HotelManager>.instance.StartAd(_currAdConfig.id, data =>
			{
				UITool.SetToggle(_currTag, true);
			});
	}
	
	public void OnClickStopAd()
	{
		if (_currAdConfig != null)
			Core.Singleton<HotelManager>.instance.StopAd(_currAdConfig.id, data =>
			{
				UITool.SetToggle(_currTag, true);
			});
	}

	private void SelectAd(Config.AdType adType)
	{
		var config = Config.ConfigAd.FindOfType(adType);

		UITool.SetLocalizedString(people, peopleString, s => string.Format(s, UITool.ToPercentString(config.flow)));
		UITool.SetLocalizedString(hourCost, hourCostString, s => string.Format(s, UITool.ToCurrencyString(config.hourCost)));
		title.text = config.name;
		description.text = config.desc;
		startPrice.text = UITool.ToCurrencyString(config.price);
		_currAdConfig = config;
		
		// If the selected type is the one already running, hide the price's parent and show the
		// stop button; otherwise the reverse.
		if (Data.HotelData.Data.adData.AdType == adType)
		{
			Tools.SetParentActive(startPrice, false);
			stopButton.SetActive(true);
		}
		else
		{
			Tools.SetParentActive(startPrice, true);
			stopButton.SetActive(false);
		}
	}

	public void SelectNewspaper(bool open)
	{
		if (open)
			SelectAd(Config.AdType.Newspaper);
	}
	
	public void SelectTv(bool open)
	{
		if (open)
			SelectAd(Config.AdType.Tv);
	}
	
	public void SelectRadio(bool open)
	{
		if (open)
			SelectAd(Config.AdType.Radio);
	}
	
	public void SelectInternet(bool open)
	{
		if (open)
			SelectAd(Config.AdType.Network);
	}

	public void SelectTag(Toggle t) => _currTag = t;
#pragma warning restore CS8618 // Non-nullable field must contain a value.


}
