/*
 * Drives the double-time panel: it shows the boost multiplier, the time added per video and the
 * time cap, taken from the player's double-time settings. It tracks the remaining boost time live
 * and offers a rewarded video that adds more. The same panel shows a 3D model of one operator
 * (managerId) with a hire button that stays visible until the player owns that operator.
 * Subscriptions made in OnOpen are tied to closeDisposable, so they stop when the panel closes.
 */
using Config;
using GameCode.Data;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using UniRx;

namespace GameCode.UI
{
    public class UIDoubleTime : UIController<UIDoubleTime>
    {
        public LocalizeStringEvent descText;
        public Text doubleText;
        public LocalizeStringEvent maxTimeText;
        public Text timeLeftText;
        public SlicedFilledImage timeProgress;
        public Button videoButton;

        /// <summary>
        /// Operator shown on the hire section; the same id is used for the model, the name and
        /// skill text, the ownership check and the hire panel.
        /// </summary>
        public int managerId = 3;

        public Text managerName;
        public Text skill;
        public Button hireButton;

        public UIModel3DOperator operatorModel;

        private int _times;
        private float _addTime;
        private float _maxTime;


        /// <summary>
        /// Caches the settings once at awake, so the texts show the values read at that time.
        /// </summary>
        protected override void OnAwake()
        {
            _times = PlayerData.Data.DoubleData.times;
            _addTime = PlayerData.Data.DoubleData.addTime;
            _maxTime = PlayerData.Data.DoubleData.maxTime;
            videoButton.onClick.AddListener(OnClickVideo);
            
            descText.OnUpdateString.AddListener(desc =>
            {
                // The localized pattern gets the multiplier and addTime in whole minutes; for
                // example, addTime 1800 formats as "30".
                descText.GetComponent<Text>().text = string.Format(desc, _times.ToString(), (_addTime / 60).ToString("f0"));
            });
            doubleText.text = "X" + _times;
            maxTimeText.OnUpdateString.AddListener(total =>
            {
                // The cap is shown in whole hours rounded down: 7200 seconds gives "2h" and 5400
                // gives "1h".
                maxTimeText.GetComponent<Text>().text = string.Format(total, Mathf.FloorToInt(_maxTime / 3600) + "h");
            });
            hireButton.onClick.AddListener(OnClickHire);
        }

        

        protected override void OnOpen()
        {
            PlayerData.Data.DoubleTime.Subscribe(OnDoubleTimeChange).AddTo(closeDisposable);
            // Any operator added while open refreshes the hire section, so the button hides as
            // soon as the operator is owned.
            PlayerData.Data.Operators.ObserveAdd().Subscribe(_ =>
            {
                UpdateHirePage();
            }).AddTo(closeDisposable);

            UpdateHirePage();
            
            operatorModel.Instantiate(ConfigOperator.FindOfId(managerId)?.path);
        }
        

        /// <summary>
        /// The model is turned off in OnDisable and turned back on only when the panel gains focus.
        /// </summary>
        protected override void OnFocus(bool focus)
        {
            if (focus)
            {
                operatorModel.SetActive(true);
            }
        }

        private void OnDisable()
        {
            operatorModel.SetActive(false);
        }

        private void OnDestroy()
        {
            operatorModel.UnSpawn();
        }

        public override void OnUpdate(float deltaTime)
        {
            operatorModel.UpdateModel();
        }

        private void OnDoubleTimeChange(PlayerData pd)
        {
            UpdateTimeLeft(pd);
        }


        private void UpdateTimeLeft(PlayerData pd)
        {
            // Rounds the remaining seconds down, so 125.7 shows as 125 seconds; the bar uses the
            // fraction from GetDoubleTimeValue.
            var left = Mathf.FloorToInt(pd.leftDoubleTime);
            timeProgress.fillAmount = pd.GetDoubleTimeValue;

            OnLeftTimeSecondsChange(left);
        }

        private void OnLeftTimeSecondsChange(int seconds)
        {
            timeLeftText.text = Tools.ToTimeString(Tools.ToTimeId(seconds));
        }

        private void OnClickVideo()
        {
            UITool.ShowAd("boostx2", OnVideoSuccess);
        }

        private void OnVideoSuccess()
        {
            // Runs only from the ad success callback; the DoubleTime subscription then refreshes
            // the time display.
            PlayerData.Data.AddDoubleTime();
        }

        private void UpdateHirePage()
        {
            var config = ConfigOperator.FindOfId(managerId);
            if (config != null)
            {
                managerName.text = config.name;
                skill.text = config.Skill1.desc;
            }

            UpdateHireButton();
        }

        private void UpdateHireButton()
        {
            // The button is visible only while the player has no operator with managerId.
            hireButton.gameObject.SetActive(PlayerData.Data.FindOperator(managerId) == null);
        }


        /// <summary>
        /// Opens the hire panel set to this operator and registers a callback so a successful
        /// purchase there also closes this panel.
        /// </summary>
        private void OnClickHire()
        {
            if (UITool.TryPurchase())
            {
                UIHireOperator.OpenUI(h =>
                {
                    h.SetOperator(managerId);
                    h.onPurchaseSuccess.Add(OnPurchaseSuccessClose);
                });
            }
        }

        private void OnPurchaseSuccessClose(object a)
        {
            Close();
        }
    }
}
