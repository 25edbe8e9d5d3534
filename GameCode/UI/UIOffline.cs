/*
 * Shows what the hotel earned while the player was away: total gain, cost and profit from
 * HotelData.offlineData, plus a page for hiring the offline manager operator. Opening subscribes
 * to ad availability, gem count and newly added operators; each subscription is disposed through
 * closeDisposable. The video button cuts the offline cost after an ad, and the gems button spends
 * gems on a boost; both close the panel when they succeed. Closing without destroying then
 * consumes the offline data and plays a coin effect when there was a profit.
 */
using GameCode.Data;
using SDK;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIOffline : UIController<UIOffline>
    {
        /// <summary>
        /// 面板上点击视频广告，提交Offline金币gain减offlineCost的一半
        /// </summary>
        [Header("面板上点击视频广告，提交Offline金币gain减offlineCost的一半")]
        public Button videoButton;
        /// <summary>
        /// 充钻石按钮
        /// </summary>
        [Header("充钻石按钮")]
        public Button gemsButton;
        /// <summary>
        /// Offline这期间金币总收入
        /// </summary>
        [Header("Offline这期间金币总收入")]
        public Text gainText;
        /// <summary>
        /// Offline这期间金币总支出
        /// </summary>
        [Header("Offline这期间金币总支出")]
        public Text costText;
        /// <summary>
        /// Offline这期间金币的净收益
        /// </summary>
        [Header("Offline这期间金币的净收益")]
        public Text profitText;
        /// <summary>
        /// Offline在线的最大时间
        /// </summary>
        [Header("Offline在线的最大时间")]
        public Text maxOfflineTimeText;

        [Header("用遍历查找似乎有点慢")]
        public Text totalOfflineTime;
        public LocalizedString maxOfflineTimeString;
        
        /// <summary>
        /// Operator id used for the manager model, name, skill text and hire button.
        /// </summary>
        public int offlineManagerId = 4;
        public Text managerName;
        
        public Text skill;
        public Button hireButton;
        
        public UIModel3DOperator operatorModel;
        private int _gemsNum;
        private int _gemsTimes;

        protected override void OnAwake()
        {
            videoButton.onClick.AddListener(OnClickVideo);
            gemsButton.onClick.AddListener(OnClickGems);
            // The OfflineGemsProfit variable supplies two values: index 1 is the gem cost and
            // index 2 is the count shown after "X". Both are cached once here.
            var offlineGems = Config.ConfigVariable.FindOfId(Config.ConfigVariable.OfflineGemsProfit);
            _gemsNum = offlineGems.AsInt(1);
            _gemsTimes = offlineGems.AsInt(2);
            hireButton.onClick.AddListener(OnClickHire);
        }

        protected override void OnOpen()
        {
            AdAdapter.instance.Subscribe(s =>
            {
                // 需要有可用视频状态
                videoButton.GetComponent<UIStateHelper>().SetState(s != null ? "Ok" : "No");
            }).AddTo(closeDisposable);

            PlayerData.Data.Gems.RGems.Subscribe(OnGemsChange).AddTo(closeDisposable);

            UpdateProfits(HotelData.Data.offlineData);

            // Rebuilds the hire page when an operator is added, so the hire button disappears
            // after hiring.
            PlayerData.Data.Operators.ObserveAdd().Subscribe(_ =>
            {
                UpdateHirePage();
            }).AddTo(closeDisposable);
            
            UpdateHirePage();
        }

        protected override void OnFocus(bool focus)
        {
            if (focus)
            {
                // The model is shown again on focus, because OnDisable hides it.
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
        
        private void UpdateHirePage()
        {
            var config = Config.ConfigOperator.FindOfId(offlineManagerId);
            operatorModel.Instantiate(config.path);
            managerName.text = config.name;

            // The maximum offline hours are truncated, so 7.9 shows as "7".
            var max = ((int)HotelData.Data.CalcMaxOfflineHour()).ToString();
            // The skill value is the maximum offline hours times skillValue1, truncated; for
            // example 8 × 0.5 gives "4".
            skill.text = string.Format(config.Skill1.desc, ((int)(Config.ConfigVariable.MaxOfflineHours() * config.skillValue1)).ToString());
            UITool.SetLocalizedString(totalOfflineTime, nameof(UIOffline), "YourOfflineTime",
                s => string.Format(s, Tools.Seconds2Localized2(Tools.ToIntTotalSeconds(HotelData.Data.offlineData.offlineTime))));
            UITool.SetLocalizedString(maxOfflineTimeText, maxOfflineTimeString,
                s => string.Format(s, max));

            UpdateHireButton();
        }
        
        private void UpdateProfits(HotelData.OfflineData od)
        {
            gainText.text = UITool.ToCurrencyString(od.totalGain);
            costText.text = UITool.ToCurrencyString(od.totalCost);
            profitText.text = UITool.ToCurrencyString(od.GetProfit);
        }

        private void OnGemsChange(uint gems)
        {
            var offlineGems = Config.ConfigVariable.FindOfId(Config.ConfigVariable.OfflineGemsProfit);
            // The button reads "Ok" only when the player has at least the configured gem cost.
            gemsButton.GetComponent<UIStateHelper>().SetState(PlayerData.Data.EnoughGems(offlineGems.AsInt(1))?"Ok":"No");
            gemsButton.transform.Find("Num").GetComponent<Text>().text = _gemsNum.ToString();
            gemsButton.transform.Find("X").GetComponent<Text>().text = "X" + _gemsTimes.ToString();
        }

        protected override void OnClose(bool destroy)
        {
            if (!destroy)
            {
                // Profit stays 0 without offline data. It is read before UseOfflineData runs, and
                // the coin effect plays only if that call returns true and the profit was above
                // zero.
                var profit = 0d;
                if (HotelData.Data.HasOfflineData)
                {
                    profit = HotelData.Data.offlineData.GetProfit;
                }

                if (HotelData.Data.UseOfflineData())
                {
                    if (profit > 0)
                    {
                        UIMain.PlayCoinBlowFx();
                    }
                }
            }
        }

        private void OnClickVideo()
        {
            // When the cost cannot be cut, the click does nothing and no ad is shown.
            if (!HotelData.Data.CanOfflineCutCost())
            {
                return;
            }

            // The cost is cut and the panel closed only inside the ad's callback.
            UITool.ShowAd("offlinex2", () =>
            {
                HotelData.Data.CutOfflineCost();
                Close();
            });
        }

        private void OnClickGems()
        {
            if (HotelData.Data.TryOfflineGemsDoubleGain(_gemsNum, _gemsTimes))
            {
                Close();
            }
        }
        
        private void UpdateHireButton()
        {
            // The hire button shows only while the player does not own this operator.
            hireButton.gameObject.SetActive(PlayerData.Data.FindOperator(offlineManagerId) == null);
        }

        private void OnClickHire()
        {
            // The hire panel opens only if TryPurchase returns true, and it reuses this panel's
            // skill text.
            if (UITool.TryPurchase())
            {
                UIController<UIHireOperator>.OpenUI(h =>
                {
                    h.SetOperator(offlineManagerId);
                    h.skillDescription.text = skill.text;
                });
            }
        }
    }
}
