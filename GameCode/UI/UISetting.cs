/*
 * Settings panel that mirrors the stored sound flags into two toggles and writes toggle changes
 * back through GameSetting. OnOpen reads FxOn and BgmOn and pushes them into the toggles;
 * OnCheckFx and OnCheckBGM write back only when the value differs. OnAwake wires the privacy and
 * restore-purchase buttons, and Start fills the support text with the configured email and shows
 * the app version. Restore purchase and the privacy link both show a loading overlay keyed to this
 * panel.
 */
using System;
using GameCode.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Core;
using Config;
using UnityEngine.Localization;

namespace GameCode.UI
{
    public class UISetting : UIController<UISetting>
    {
        public Toggle fxToggle;
        public Toggle bgmToggle;
        public Button privacy;
        public Button restorePurchase;
        public LocalizedString email;
        public Text issueText;

        public Text versionText;

        protected override void OnAwake()
        {
            // Purchase restore is offered only on iOS, and in the editor for testing; other
            // platforms hide the button.
            if (Application.isEditor
                || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                restorePurchase.onClick.AddListener(OnClickRestorePurchased);
                restorePurchase.gameObject.SetActive(true);
            }
            else
            {
                restorePurchase.gameObject.SetActive(false);
            }

            privacy.onClick.AddListener(OnClickPrivacy);
        }

        private void OnClickPrivacy()
        {
            UILoading.Show(this);
            // The loading overlay is hidden only on success, so a failed lookup leaves it shown.
            UITool.GetLocalizedText("BuiltInTable", "PrivacyUrl").OnSuccess(url =>
            {
                UILoading.Hide(this);
                Application.OpenURL(url);
            });
        }

        private void Start()
        {
            UITool.OnLocalizedText(email, txt =>
            {
                // The localized pattern receives the configured email as its first format
                // argument.
                issueText.text = string.Format(txt, ConfigGame.Config.email);
            });
            versionText.text = Application.version;
        }

        protected override void OnOpen()
        {
            // Both getters read PlayerPrefs on every call, so the toggles reflect changes made
            // while the panel was closed.
            UpdateFx(GameSetting.FxOn);
            UpdateBgm(GameSetting.BgmOn);
        }

        private void UpdateFx(bool isOn)
        {
            UITool.SetToggle(fxToggle, isOn);
        }

        private void UpdateBgm(bool isOn)
        {
            UITool.SetToggle(bgmToggle, isOn);
        }

        /// <summary>
        /// Writes happen only on a real change, because each write saves prefs and sends a
        /// telemetry event.
        /// </summary>
        public void OnCheckFx(bool check)
        {
            if (GameSetting.FxOn != check)
            {
                // The setter saves prefs and sends telemetry; UpdateFx then brings the toggle in
                // line with the stored value.
                GameSetting.FxOn = check;
                UpdateFx(check);
            }
        }

        public void OnCheckBGM(bool check)
        {
            // Mirrors OnCheckFx for the music toggle: the comparison against the stored value
            // keeps repeated callbacks from rewriting it.
            if (GameSetting.BgmOn != check)
            {
                GameSetting.BgmOn = check;
                UpdateBgm(check);
            }
        }

        private void OnClickSubmitIssue()
        {
            SendEmail();
        }
        
        private void SendEmail()
        {
            string recipient = ConfigGame.Config.email;
            // EscapeURL turns spaces into "+", which mail clients keep literally, so it is
            // replaced with %20.
            string subject = MyEscapeURL("");
            string body = MyEscapeURL("");
            // Only subject and body go through MyEscapeURL; the recipient is inserted as
            // configured.
            Application.OpenURL($"mailto:{recipient}?subject={subject}&body={body}");
        }
        
        private string MyEscapeURL (string url)
        {
            return UnityWebRequest.EscapeURL(url).Replace("+","%20");
        }
        
        private void OnClickRestorePurchased()
        {
            UILoading.Show(this);
            // The callback receives true on success; either way a toast is shown first and the
            // loading overlay is then hidden.
            PurchasingManager.instance.RestorePurchases(b =>
            {
                UITool.ShowUIStringToast(b ? "Store/RestorePurchaseSuccess" : "Store/RestorePurchaseFailed", true);
                UILoading.Hide(this);
            });
        }
        
        
    }
}
