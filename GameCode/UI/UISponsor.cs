/*
 * Sponsor offer popup in three variants: money (showing a prize), night and clean. Each variant
 * sets the title, stores its SponsorType, switches the UIStateHelper state named after that type
 * and relabels the video button. Both buttons pass the stored type to SponsorManager, true for the
 * video choice and false for "no thanks", then close.
 */
using Config;
using GameCode.Data;
using GameCode.SDK;
using UnityEngine;
using UnityEngine.UI;
using Core;
using UnityEngine.Localization;

namespace  GameCode.UI
{
    public class UISponsor : UIController<UISponsor>
    {
        public Text title;
        public Text money;
        public Text video;

        public LocalizedString speedMoneyString;
        public LocalizedString nightString;
        public LocalizedString cleanString;
        public LocalizedString watchVideoString;
        public LocalizedString receiveString;

        private UIStateHelper _stateHelper;

        protected override void OnAwake()
        {
            _stateHelper = GetComponent<UIStateHelper>();
        }

        private void UpdateVideoButtonText()
        {
            // With the SkipSponsorAd skill the button reads "receive" instead of "watch video"; the click
            // path is the same either way.
            if (Deployer.instance.HasSkill(SkillType.SkipSponsorAd))
            {
                UITool.SetLocalizedString(video, receiveString);
            }
            else
            {
                UITool.SetLocalizedString(video, watchVideoString);
            }
        }

        /// <summary>
        /// Holds the enum's zero value until one of the As…Page methods runs, and the buttons send
        /// whatever it holds.
        /// </summary>
        private SponsorManager.SponsorType _sponsorType;
        /// <summary>
        /// 卡车载走屋子里的乱七八遭物件，发赞助费
        /// 酸奶公司赞助了
        /// 酸奶电台发赞助费
        /// </summary>
        /// <param name="prize"></param>
        public void AsSpeedMoneyPage(float prize)
        {
            UITool.SetLocalizedString(title, speedMoneyString);
            // Only the money page writes the prize text.
            money.text = UITool.ToCurrencyString(prize);
            _sponsorType = SponsorManager.SponsorType.Money;
            _stateHelper.SetState(_sponsorType.ToString());
            UpdateVideoButtonText();
        }

        public void AsNightPage()
        {
            UITool.SetLocalizedString(title, nightString);
            _sponsorType = SponsorManager.SponsorType.Night;
            _stateHelper.SetState(_sponsorType.ToString());
            UpdateVideoButtonText();
        }

        public void AsCleanPage()
        {
            UITool.SetLocalizedString(title, cleanString);
            _sponsorType = SponsorManager.SponsorType.Clean;
            _stateHelper.SetState(_sponsorType.ToString());
            UpdateVideoButtonText();
        }

        public void OnClickNoThanks()
        {
            // Passing false tells SponsorManager the player declined the video.
            SponsorManager.instance.ShowSponsorVideo(_sponsorType, false);
            Close();
        }

        public void OnClickVideo()
        {
            SponsorManager.instance.ShowSponsorVideo(_sponsorType, true);
            Close();
        }
    }
}
