/*
 * Keeps the top bar of coins, gems, power and star level in step with game data. Init subscribes
 * to the data streams and ties every subscription to the owner's closeDisposable. Coin and gem
 * changes roll the number up from the last settled value, except while the owner is in BeginOpen,
 * when the text is set directly. A collect flow pairs StartCollectCoin or StartCollectGems with
 * CoinCollected or GemsCollected. Changes between the two calls are ignored, and the finishing
 * call rolls to the current value and punches the icon.
 */
using System.Numerics;
using Config;
using Core;
using DG.Tweening;
using GameCode.Data;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace GameCode.UI
{
    public class UIPocket : MonoBehaviour
    {
        /// <summary>
        /// Set to this pocket when it is shown; Show(false) leaves it unchanged.
        /// </summary>
        public static UIPocket Current { get; private set; }
        [SerializeField] private TextMeshProUGUI coinText;
        [SerializeField] private TextMeshProUGUI powerText;
        [SerializeField] private TextMeshProUGUI gemsText;
        [SerializeField] private Button btnGems;
        [SerializeField] private LevelStar levelStar;
        [SerializeField] private Transform starIcon;
        [SerializeField] private Transform coinIcon;
        [SerializeField] private Transform gemsIcon;
        private UIController _owner;

        private CompositeDisposable _coinRolling;
        /// <summary>
        /// Value the last completed coin roll reached; the next roll starts from it, and it changes
        /// only when a roll completes.
        /// </summary>
        private double _oldCoinValue;
        /// <summary>
        /// True between StartCollectCoin and CoinCollected; coin changes in between are dropped,
        /// and CoinCollected reads the final value.
        /// </summary>
        private bool _collectingCoin;
        
        private bool _collectingGems;
        private CompositeDisposable _gemsRolling;
        private uint _oldGemsValue;

        /// <summary>
        /// World position of the icon, reduced to x and y.
        /// </summary>
        public Vector2 GetGemsPos => gemsIcon.transform.position;
        public Vector2 GetCoinPos => coinIcon.transform.position;

        public void Init(UIController owner)
        {
            _owner = owner;
            btnGems.onClick.AddListener(OnClickGems);
            HotelData.Data.Coin.RCoin.Subscribe(OnCoinChange).AddTo(owner.closeDisposable);
            PlayerData.Data.Gems.RGems.Subscribe(OnGemsChange).AddTo(owner.closeDisposable);
            MessageBroker.Default.Receive<PowerData>().Subscribe(OnPowerChange).AddTo(owner.closeDisposable);
            // The star bar is drawn once here without tween or effect, then redrawn with both on
            // each later cost change.
            UpdateLevelStar(HotelData.Data.currPlayerCost.Value, true);
            HotelData.Data.currPlayerCost.SubscribeSilent(cost => UpdateLevelStar(cost, false)).AddTo(owner.closeDisposable);
            OnPowerChange(HotelData.Data.GetPowerData());
        }

        public void Show(bool show)
        {
            if (show) Current = this;
        }

        public void PlayCoinGainFx()
        {
            var inst = ClassSingleton<PoolManager>.instance.SpawnMany<Transform>("ui_bloom01", (Vector3)Vector2.zero).transform;
            inst.SetParent(coinIcon, false);
            inst.localPosition = Vector3.zero;
        }
        
        private void UpdateLevelStar(float cost, bool init)
        {
            if (!init)
                PlayStarGainFx();
            
            var currLv = HotelData.Data.Stars;
            var maxExp = HotelData.Data.totalPlayerCost;
            levelStar.SetStar(currLv, cost, maxExp, !init);
        }

        private void PlayStarGainFx()
        {
            var inst = ClassSingleton<PoolManager>.instance.SpawnMany<Transform>("ui_bloom01", (Vector3)Vector2.zero).transform;
            inst.SetParent(starIcon, false);
            inst.localPosition = Vector3.zero;
        }

        private void OnPowerChange(PowerData data)
        {
            SetPowerText(data.cost, data.supply);
        }

        private void SetPowerText(int power, int maxPower)
        {
            if (power > maxPower)
            {
                // A cost above supply is drawn in red.
                powerText.text = $"<color=#FF0000>{power.ToString()} / {maxPower.ToString()}</color>";
            }
            else
            {
                powerText.text = $"{power.ToString()} / {maxPower.ToString()}";
            }
        }

        public void StartCollectCoin()
        {
            _collectingCoin = true;
            // Stops any running roll and icon tweens before the collect animation starts.
            _coinRolling?.Dispose();
            coinIcon.DOKill();
        }

        public void StartCollectGems()
        {
            _collectingGems = true;
            _gemsRolling?.Dispose();
            gemsIcon.DOKill();
        }

        private void OnCoinChange(double coin)
        {
            // While the owner is opening, the value is shown as it is and recorded as settled,
            // with no roll.
            if (_owner.Status == UIStatus.BeginOpen)
            {
                _oldCoinValue = coin;
                SetCoinText(coin);
                return;
            }

            if (_collectingCoin) return;
            
            // A new change cancels the running roll, and the new roll starts from _oldCoinValue,
            // not from the number on screen.
            _coinRolling?.Dispose();
            _coinRolling = new CompositeDisposable();

            var roll = ((float)_oldCoinValue).RollNumber((float)coin);
            // One subscription records the target when the roll ends, and the other writes each
            // step to the text. Both live in _coinRolling, so a later change cancels them
            // together.
            roll.DoOnCompleted(() => _oldCoinValue = coin).Subscribe().AddTo(_coinRolling);
            roll.Subscribe(f => SetCoinText(f)).AddTo(_coinRolling);
            _coinRolling.AddTo(_owner.closeDisposable);
        }

        private void SetCoinText(double coin)
        {
            coinText.text = coin.ToCurrencyStringK();
        }

        public void CoinCollected()
        {
            _collectingCoin = false;
            OnCoinChange(HotelData.Data.GetCoin);
            // When the punch scale ends, the scale is reset to one.
            coinIcon.DOPunchScale(new UnityEngine.Vector3(1.2f, 1.2f, 1.2f), 0.2f).OnComplete(() => coinIcon.localScale = Vector3.one);
        }

        public void GemsCollected()
        {
            _collectingGems = false;
            OnGemsChange(PlayerData.Data.GetGems);
            gemsIcon.DOPunchScale(new UnityEngine.Vector3(1.2f, 1.2f, 1.2f), 0.2f).OnComplete(() => gemsIcon.localScale = Vector3.one);
        }
        
        private void OnGemsChange(uint gems)
        {
            if (_owner.Status == UIStatus.BeginOpen)
            {
                _oldGemsValue = gems;
                gemsText.text = gems.ToString();
                return;
            }
            
            if (_collectingGems) return;
            
            _gemsRolling?.Dispose();
            _gemsRolling = new CompositeDisposable();

            // Gems roll the same way as coins, starting from _oldGemsValue.
            var roll = ((float)_oldGemsValue).RollNumber((float)gems);
            roll.DoOnCompleted(() => _oldGemsValue = gems).Subscribe().AddTo(_gemsRolling);
            roll.Subscribe(f => gemsText.text = f.ToGemString()).AddTo(_gemsRolling);
            _gemsRolling.AddTo(_owner.closeDisposable);
        }

        private void OnClickGems()
        {
            OpenUIStore();
        }

        private void OpenUIStore()
        {
            UIStore.OpenStore(null);
        }
    }
}
