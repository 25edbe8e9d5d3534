/*
 * Implements one slot in the toy box lists, which can act as a store entry with a buy button or a
 * bag entry with a quantity and a place button. UpdateSlot sets the shared display, and then
 * AsStore or AsBag applies the mode. Subscriptions for the mode are added to a container that
 * exists only while the slot is enabled, so they end when the slot is disabled. A bag slot whose
 * toy is usable can start a placement preview, and the toy box closes when that preview starts.
 */
using Config;
using GameCode.Data;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    [System.Serializable]
    public class UIToySlotList : UIListItemPool<UIToyBoxToySlot>
    {
    }



    public class UIToyBoxToySlot : MonoBehaviour
    {

        public Image icon;

        public Text toyName;

        public Text toyDesc;

        public Button buy;

        public Button place;

        public TextMeshProUGUI quantity;

        private UIStateHelper _state;

        /// <summary>
        /// Created in OnEnable and disposed and cleared in OnDisable, so AsStore and AsBag must run
        /// while the slot is enabled.
        /// </summary>
        private CompositeDisposable _subscriber;

        public Config.ConfigToy.Data Config { get; private set; }

        /// <summary>
        /// Set only by AsBag, so store slots keep it null and their place click does nothing.
        /// </summary>
        private ToyData Data { get; set; }

        private void Awake()
        {
            _state = GetComponent<UIStateHelper>();
            buy.onClick.AddListener(OnClickBuy);
            place.onClick.AddListener(OnClickSlot);
        }

        private void OnClickSlot()
        {
            // The toy box closes only if the placement preview actually started.
            if (Data !=null && Data.Usable && Core.ClassSingleton<ToySystem>.instance.StartPlaceToyPreview(Data))
            {
                Core.Singleton<UIManager>.instance.CloseUI<UIToyBox>();
            }
        }


        private void OnEnable()
        {
            _subscriber = new CompositeDisposable();
        }


        private void OnDisable()
        {
            _subscriber?.Dispose();
            _subscriber = null;
        }


        private void OnClickBuy()
        {
            DataHelper.BuyToy(Config, 1);
        }


        public void UpdateSlot(Config.ConfigToy.Data config)
        {
            Config = config;
            toyName.text = config.name;
            toyDesc.text = config.desc;
            string path = AssetHelper.ToyIcon(config.GetRes);
            UITool.SetImageSprite(icon, path);
            // Placing is allowed only for toys that belong to the player's current hotel.
            place.interactable = config.IsMap(HotelData.HotelId);
        }

        public void AsStore()
        {
            _state.SetState("Store");
            UITool.SetCostButton(buy.gameObject, Config.costType, Config.price).AddTo(_subscriber);
            // Recomputes the buy button state when the cost currency changes: "Ok" only if the
            // player can afford it, the toy is not full and it belongs to the current hotel, and
            // "No" otherwise.
            DataHelper.Subscribe(Config.costType, () =>
            {
                var enoughCost = DataHelper.EnoughCost(Config.costType, Config.price);
                var isFull = PlayerData.Data.IsToyFull(Config.id);
                var canBuy = Config.IsMap(HotelData.HotelId);
                buy.GetComponent<StateMaster>().SetState((canBuy && enoughCost && !isFull) ? "Ok" : "No");
            });
        }

        public void AsBag(ToyData data)
        {
            Data = data;
            _state.SetState("Bag");
            // Keeps the label in sync with the toy's quantity; for example, 3 shows "x3".
            data.quantity.Subscribe(q =>
            {
                quantity.text = "x" + q;
            }).AddTo(_subscriber);
        }
    }
}
