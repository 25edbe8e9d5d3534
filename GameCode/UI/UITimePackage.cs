/*
 * A purchase panel for the current time-limited package. On open it shows the price, the reward
 * items and a digit-image countdown taken from TimePackageManager.Current. Each update feeds delta
 * time into _timeLeft, whose whole-second stream redraws the digits until the panel closes. Buying
 * checks that the offer is still valid, starts the store purchase and closes the panel when that
 * purchase succeeds.
 */
using System;
using System.Threading.Tasks;
using Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GameCode.UI
{
    public class UITimePackage : UIController<UITimePackage>
    {
        public Button buyButton;
        public TMPro.TextMeshProUGUI price;
        public ImageTime imageTime;
        public UIListItemRectTransformPool itemPool;

        private PurchaseProduct Product { get; set;  }
        private ReactiveSecond _timeLeft;


        public override bool IsUpdate => true;

        protected override void OnAwake()
        {
            // Three pooled reward slots are made up front; more are created on demand by the pool.
            itemPool.Init(3);
            _timeLeft = new ReactiveSecond();
            buyButton.onClick.AddListener(OnClickBuy);
        }

        private void OnClickBuy()
        {
            if (!TimePackageManager.instance.IsValid)
            {
                UITool.ShowUIStringToast("Store/PurchaseUnavailable", true);
                return;
            }
            
            Task<bool> task = UITool.StartPurchase(Product);
            // A null task means no purchase was started, so nothing is waited on.
            if (task == null)
                return;

            task.ContinueWithOnMT((_task) =>
            {
                if (Tools.IsTrue(_task))
                {
                    Close();
                }
            });
        }

        protected override void OnOpen()
        {
            UpdateContent();
            // The subscription is tied to closeDisposable, so each open adds exactly one countdown
            // listener and closing removes it.
            _timeLeft.second.Subscribe(UpdateTimeLeft).AddTo(closeDisposable);
        }

        public override void OnUpdate(float deltaTime)
        {
            _timeLeft.Update(deltaTime);
        }

        private void UpdateContent()
        {
            TimePackageInfo info = TimePackageManager.instance.Current.Value;
            // With no offer the panel keeps whatever it last showed.
            if (info == null)
                return;

            TimeSpan t = info.TimeLeft;
            _timeLeft.SetTime((float)t.TotalSeconds);
            Product = PurchasingManager.instance.GetProduct(info.config.storeId);
            // A missing product shows "-" as the price, and buying then passes a null Product to
            // StartPurchase.
            price.text = Product == null ? "-" : Product.GetLocalizedPrice();
            UpdateRewardItems(info.config);
            imageTime.SetTime(t);
        }

        private void UpdateTimeLeft(int seconds)
        {
            TimeSpan t = Tools.ToTimeId(seconds).ToTimeSpan();
            imageTime.SetTime(t.Hours, t.Minutes, t.Seconds);
        }
        
        
        private void UpdateRewardItems(Config.ConfigStore.Data config)
        {
            // Recycling first means reopening never stacks rewards from an earlier open.
            itemPool.Clear();
            foreach (Config.PlayerItem playerItem in config.Items)
            {
                var item = itemPool.SpawnItem();
                SetRewardItem(item, playerItem);
            }

            
        }
        
        private void SetRewardItem(Transform item, Config.PlayerItem playerItem)
        {
            // Each reward prefab needs children named "Num", holding a TextMeshProUGUI, and
            // "Icon", holding an Image.
            item.Find("Num").GetComponent<TMPro.TextMeshProUGUI>().text = "x" + playerItem.num;
            UITool.SetImageSprite(item.Find("Icon").GetComponent<Image>(), AssetHelper.PlayerItemIcon(playerItem));
        }
    }

    /// <summary>
    /// Shows hours, minutes and seconds as pairs of digit sprites, one Image per digit.
    /// </summary>
    [Serializable]
    public class ImageTime
    {
        public Sprite[] timeSprites;
        public Image hour1;
        public Image hour0;
        public Image minute1;
        public Image minute0;
        public Image second1;
        public Image second0;

        public Sprite GetNum(int num)
        {
            // timeSprites is indexed by digit value. Out-of-range values are clamped, so with 10
            // sprites a tens value of 12 shows the sprite at index 9, and negatives show index 0.
            num = Mathf.Clamp(num, 0, timeSprites.Length - 1);
            return timeSprites[num];
        }

        private void SetPart(Image i1, Image i0, int num)
        {
            // The value is split into tens and units: 47 becomes 4 and 7. For -5, integer division
            // gives 0 and the remainder -5, which is clamped to 0.
            i1.sprite = GetNum(num / 10);
            i0.sprite = GetNum(num % 10);
        }

        public void SetTime(TimeSpan time)
        {
            // TimeSpan.Hours excludes whole days, so 25 h 3 min is drawn as 01:03:00.
            SetTime(time.Hours, time.Minutes, time.Seconds);
        }

        public void SetTime(int hour, int minute, int second)
        {
            SetPart(hour1, hour0, hour);
            SetPart(minute1, minute0, minute);
            SetPart(second1, second0, second);
        }
    }
}
