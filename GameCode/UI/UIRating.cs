/*
 * Rating prompt where "later" just closes the panel. "Rate" shows a loading indicator, starts the
 * SDK rating flow and closes at once, and the callback later hides the loading and records success
 * in PlayerData.
 */
using GameCode.Data;
using GameCode.SDK;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIRating : UIController<UIRating>
    {
        public Button rateButton;
        public Button laterButton;

        protected override void OnAwake()
        {
            laterButton.onClick.AddListener(Close);
            rateButton.onClick.AddListener(() =>
            {
                OnClickRating();
                Close();
            });
        }

        private void OnClickRating()
        {
            UILoading.Show(this);
            SdkLoader.Adapter.StartRating(rateResult =>
            {
                // Loading is hidden whatever the result; only a true result counts as rated.
                UILoading.Hide(this);
                if (rateResult) PlayerData.Data.RateSuccess();
            });
        }
    }
}
