/*
 * Drives one hotel card in the selector. The caller sets Config, Unlocked and Stars and then calls
 * UpdateItem, which resolves a store product and draws either the unlocked layout (money, star
 * row, position marker, offline countdown) or the locked layout (required stars). OnUpdate runs
 * that countdown frame by frame, and both the start button and a completed purchase launch the
 * hotel through Game.instance.StartHotelRightNow.
 */
using Config;
using Core;
using GameCode.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UISelectHotelItem : MonoBehaviour
    {
        public Text hotelTitle;
        public Text hotelDesc;
        public Text currentMoney;
        public Sprite star;
        public Sprite greyStar;
        public Image hotelIcon;
        // 解锁需要的星星
        public Text starRequire;
        // 当前位置
        public GameObject myPosition;
        // 出发按钮
        public Button startHotel;
        // 离线时间
        public Text offlineTime;
        public TextMeshProUGUI unlockPrice;
        public GameObject payUnlock;

        [SerializeField]
        private UIListItemImagePool starPool;
        /// <summary>
        /// Static, so every card shares one star template.
        /// </summary>
        private static Image _starPrefab;

        public ConfigMap.Data Config { get; set; }
        public bool Unlocked { get; set; }
        public int Stars { get; set; }

        private UIStateHelper _state;
        [SerializeField]
        private UIStateHelper timeState;
        private PurchaseProduct Product { get; set; }

        /// <summary>
        /// The template is created lazily as an inactive GameObject holding an Image, so the
        /// template itself never renders. The Unity null check rebuilds it if the object was
        /// destroyed.
        /// </summary>
        private Image GetStarPrefab
        {
            get
            {
                if (!_starPrefab)
                {
                    var container = new GameObject();
                    _starPrefab = container.AddComponent<Image>();
                    container.SetActive(false);
                }

                return _starPrefab;
            }
        }

        private void Awake()
        {
            // UIStateHelper must sit on the same GameObject, because UpdateItem switches its
            // Locked and Unlocked states.
            _state = GetComponent<UIStateHelper>();
            starPool.prefab = GetStarPrefab;
            // Eight stars preallocated; Overflow lets the pool grow if more are requested.
            starPool.Init(8);
            starPool.pool.overType = PoolOverType.Overflow;
            startHotel.onClick.AddListener(OnClickStartHotel);
            // The pay handler goes on the Button that holds unlockPrice or one of its parents.
            var button = unlockPrice.GetComponentInParent<Button>();
            button.onClick.AddListener(OnClickUnlockPay);
        }

        /// <summary>
        /// Product is only assigned when the map has a store entry.
        /// </summary>
        private void UpdateProduct()
        {
            var config = ConfigStore.FindMap(Config.id);
            if (config != null)
            {
                Product = ClassSingleton<PurchasingManager>.instance.GetProduct(config.storeId);
            }
        }

        private void UpdatePayButton()
        {
            // Without a product the pay block is hidden, so OnClickUnlockPay is unreachable
            // through it.
            if (Product == null)
            {
                payUnlock.SetActive(false);
                return;
            }
            payUnlock.SetActive(true);
            unlockPrice.text = Product.GetLocalizedPrice();
        }

        private void OnClickUnlockPay()
        {
            if (Product != null)
            {
                // After a successful purchase the hotel is started immediately instead of waiting
                // for a star unlock.
                UITool.StartPurchaseWithSuccess(Product, () =>
                {
                    Game.instance.StartHotelRightNow(Config.id, true);
                });
            }
        }

        public void UpdateItem()
        {
            UpdateProduct();
            UpdatePayButton();
            hotelTitle.text = Config.hotelName;
            hotelDesc.text = Config.hotelDesc;
            UITool.SetImageSprite(hotelIcon, AssetHelper.HotelIcon(Config.id));
            // The hotel currently being played shows the position marker in place of the start
            // button and no offline timer.
            var isCurrent = Config.id == GameCode.Data.HotelData.HotelId;
            if (Unlocked)
            {
                currentMoney.text = GameCode.Data.HotelData.GetMoneyOfHotel(Config.id).ToCurrencyStringK();
                ShowGotStars(Stars, ConfigMap.MaxStarLevel);
                _state.SetState("Unlocked");
                myPosition.SetActive(isCurrent);
                startHotel.gameObject.SetActive(!isCurrent);
                // Because of the short-circuit, CheckOfflineTime only runs for other hotels. It
                // also sets _offlineSeconds as a side effect.
                timeState.gameObject.SetActive(!isCurrent && CheckOfflineTime(Config.id));
            }
            else
            {
                if (Config.WIP)
                {
                    // WIP maps hide the whole star-requirement block, because stars cannot unlock
                    // them.
                    starRequire.SetParentActive(false);
                }
                else
                {
                    starRequire.text = Config.openStar.ToString();
                    starRequire.SetParentActive(true);
                }

                _state.SetState("Locked");
                startHotel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Starting at -1 guarantees the first OnUpdate writes the text.
        /// </summary>
        int _lastSeconds = -1;
        float _offlineSeconds = 0;
        /// <summary>
        /// The label is rewritten only when the whole-second value changes. For example, 3.7
        /// remaining floors to 3 and stays 3 until the value drops below 3. At 0 the timer switches
        /// to its Locked state. The decrement comes after the display and is clamped at 0.
        /// </summary>
        public void OnUpdate(float deltaTime)
        {
            if (!Unlocked) return;
            if (!timeState.gameObject.activeSelf) return;
            var cur = Mathf.FloorToInt(_offlineSeconds);
            if (_lastSeconds != cur)
            {
                _lastSeconds = cur;
                offlineTime.text = Tools.SecondsToHMS(cur);
                timeState.SetState(cur <= 0 ? "Locked" : "Unlocked");
            }
            _offlineSeconds = Mathf.Max(0, _offlineSeconds - deltaTime);
        }

        /// <summary>
        /// Returns false when there is no saved time, which hides the timer. Otherwise the
        /// remaining time is the maximum offline hours in seconds minus the elapsed offline time.
        /// For example, a 2-hour maximum with 1800 seconds offline gives 7200 - 1800 = 5400 seconds
        /// left.
        /// </summary>
        private bool CheckOfflineTime(int hotelId)
        {
            var hotelTime = SaveData<HotelTime>.LoadOfHotel(hotelId);
            if (hotelTime == null) return false;
            var needSeconds = HotelData.Data.CalcMaxOfflineHour() * 3600f;
            var current = hotelTime.OfflineTime.TotalSeconds;
            _offlineSeconds = Mathf.Max(0, needSeconds - (float)current);
            return true;
        }
        
        /// <summary>
        /// Earned stars come first, then grey ones up to the maximum. For example, 2 of 5 gives 2
        /// filled and 3 grey. If curStar exceeds maxStar, grayCount is negative and the grey loop
        /// does nothing.
        /// </summary>
        private void ShowGotStars(int curStar, int maxStar)
        {
            starPool.Clear();
            var grayCount = (maxStar - curStar);
            for (var i = 0; i < curStar; i++)
            {
                var image = starPool.SpawnItem();
                image.sprite = star;
                image.gameObject.SetActive(true);
            }

            for (var i = 0; i < grayCount; i++)
            {
                var image = starPool.SpawnItem();
                image.sprite = greyStar;
                image.gameObject.SetActive(true);
            }
        }

        private void OnClickStartHotel()
        {
            // Clicking the current hotel does nothing.
            if (Config.id != HotelData.HotelId)
            {
                Game.instance.StartHotelRightNow(Config.id, true);
            }
        }
    }
}
