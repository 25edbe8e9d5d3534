/*
 * Drives a double-earnings widget. The button is hidden while the DoubleEarn skill is active, and
 * Init sets the multiplier label once. Update shows the countdown text only while the player's
 * remaining double time is above zero, and refreshes it on every call.
 */
using Core;
using GameCode.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    [System.Serializable]
    public class DoubleTime
    {
        public Button button;
        public Text time;
        public Text times;

        /// <summary>
        /// Tracks whether the countdown text is shown, so SetActive runs only when leftDoubleTime
        /// crosses zero.
        /// </summary>
        private bool _timeActive;

        public void Init()
        {
            times.text = "x" + PlayerData.Data.DoubleData.times.ToString();
        }

        public void UpdateButtonStatus()
        {
            // The button is hidden while the DoubleEarn skill is active.
            button.gameObject.SetActive(!ClassSingleton<Deployer>.instance.HasSkill(Config.SkillType.DoubleEarn));
        }

        private void ActiveTimeText(bool active)
        {
            time.gameObject.SetActive(active);
            _timeActive = active;
        }

        public void Update(PlayerData pd)
        {
            if (_timeActive)
            {
                if (pd.leftDoubleTime <= 0)
                {
                    ActiveTimeText(false);
                }
            }
            else
            {
                if (pd.leftDoubleTime > 0)
                {
                    ActiveTimeText(true);
                }
            }

            if (_timeActive)
            {
                // Fractional seconds are floored before formatting, so 9.8 seconds left is
                // formatted as 9.
                time.text = Mathf.FloorToInt(pd.leftDoubleTime).ToTimeId().ToTimeString();
            }
        }
    }
}
