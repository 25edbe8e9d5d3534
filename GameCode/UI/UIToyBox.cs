/*
 * Runs the toy box screen with two pages: a bag of owned toys and a store filtered by hotel. Each
 * page uses a scroll view that asks for items by index through onItemRender and fills them from
 * cached lists, which are rebuilt when the bag page is entered or a hotel is selected. The hotel
 * selector toggles are created once; choosing one records the hotel id and rebuilds the store
 * list, and the current hotel is chosen by default. The first open shows the bag if the player
 * owns a toy and the store otherwise; later opens return to the last page.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Config;
using Core;
using DG.Tweening;
using GameCode.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIToyBox : UIController<UIToyBox>
    {
        /// <summary>
        /// The enum names are used as page keys through ToString.
        /// </summary>
        private enum Page
        {
            Bag,
            Store
        }
        public UIListItemTogglePool hotelSelectors;

        public UITogglePage page;

        [SerializeField] private ScrollView bagScroll;

        [SerializeField] private ScrollView storeScroll;

        private readonly List<ConfigToy.Data> _storeToys = new List<Config.ConfigToy.Data>();

        private readonly List<ToyData> _bagToys = new List<ToyData>();

        private Toggle _selectedHotel;


        private int _hotelId;

        protected override void OnAwake()
        {
            page.Init<Page>(this);
            bagScroll.onItemRender.AddListener(OnBagFillItem);
            storeScroll.onItemRender.AddListener(OnStoreFillItem);
        }

        /// <summary>
        /// Searches only the slot objects that currently exist under the store scroll view and
        /// compares by config reference; returns null when none matches.
        /// </summary>
        public UIToyBoxToySlot FindSlot(ConfigToy.Data config)
        {
            return storeScroll.GetComponentsInChildren<UIToyBoxToySlot>().FirstOrDefault(item => item.Config == config);
        }

        public UIToyBoxToySlot FindBagSlot(ConfigToy.Data config)
        {
            return bagScroll.GetComponentsInChildren<UIToyBoxToySlot>().FirstOrDefault(item => item.Config == config);
        }

        /// <summary>
        /// Slots are reused by the scroll view, so each render overwrites the slot with the config
        /// at that index.
        /// </summary>
        private void OnStoreFillItem(int index, Transform item)
        {
            var slot = item.GetComponent<UIToyBoxToySlot>();
            var config = _storeToys[index];
            slot.UpdateSlot(config);
            slot.AsStore();
        }


        private void OnBagFillItem(int index, Transform item)
        {
            var slot = item.GetComponent<UIToyBoxToySlot>();
            var toyData = _bagToys[index];
            var config = toyData.Config;
            slot.UpdateSlot(config);
            slot.AsBag(toyData);
        }


        protected override void OnOpen()
        {
            if (page.ZeroTimes)
            {
                page.OpenPage(PlayerData.Data.HasToy() ? Page.Bag.ToString() : Page.Store.ToString());
            }
            else
            {
                page.OpenLastPage();
            }
        }

        public void OpenStorePage()
        {
            page.OpenPage(Page.Store.ToString());
        }


        public void OpenBagPage()
        {
            page.OpenPage(Page.Bag.ToString());
        }


        private void OnBagEnter()
        {
            UpdateBagToyList();
        }


        private void OnStoreEnter()
        {
            UpdateHotelList();
        }


        /// <summary>
        /// Throws if the toy is not in the current store list. The position simplifies to 1 -
        /// index/total: index 0 gives 1 (the top), and index 5 of 10 gives 0.5.
        /// </summary>
        public void FocusOnStoreToy(ConfigToy.Data config)
        {
            var index = _storeToys.IndexOf(config);
            if (index == -1)
            {
                throw new System.Exception("FocusOnStoreToy Error");
            }

            var total = _storeToys.Count;

            storeScroll.verticalNormalizedPosition = 1f - (index / 2f) / (total / 2f);

            storeScroll.RefreshList();
        }

        public void FocusOnBagToy(ConfigToy.Data config)
        {
            var index = _bagToys.FindIndex(t => t.Config == config);
            if (index == -1)
            {
                throw new System.Exception("FocusOnBagToy Error");
            }

            var total = _bagToys.Count;

            bagScroll.verticalNormalizedPosition = 1f - (index / 2f) / (total / 2f);

            bagScroll.RefreshList();
        }

        /// <summary>
        /// Keeps only toys that can be bought and belong to hotelId; setting numItems makes the
        /// scroll view render that many items.
        /// </summary>
        private void UpdateStoreToyList(int hotelId)
        {
            _storeToys.Clear();
            var toys = ConfigToy.FindAll();
            foreach (var item in toys)
            {
                if (item.CanBuy && item.IsMap(hotelId))
                {
                    _storeToys.Add(item);
                }
            }

            storeScroll.numItems = (uint) _storeToys.Count;
        }

        /// <summary>
        /// Toys with a quantity of zero are left out of the bag.
        /// </summary>
        private void UpdateBagToyList()
        {
            _bagToys.Clear();
            foreach (var item in PlayerData.Data.Toys)
            {
                if (item.quantity.Value > 0)
                {
                    _bagToys.Add(item);
                }
            }

            bagScroll.numItems = (uint) _bagToys.Count;
        }


        /// <summary>
        /// After the first build, only the previously selected toggle is set again, which raises
        /// its selection again.
        /// </summary>
        private void UpdateHotelList()
        {
            if (hotelSelectors.Initialized)
            {
                if (_selectedHotel)
                {
                    UITool.SetToggle(_selectedHotel, true);
                }

                return;
            }

            Toggle selectToggle = null;
            var maps = ConfigMap.FindAllOf(MapType.Standard);
            hotelSelectors.Init(maps.Length);
            for (var i = 0; i < maps.Length; i++)
            {
                var data = maps[i];
                var instance = hotelSelectors.SpawnItem();
                UITool.SetHotelIconImage(instance.GetComponent<Image>(), data.id);
                var toggle = instance.GetComponent<Toggle>();
                var scroll =  instance.GetComponentInParent<ScrollRect>();
                toggle.group = instance.GetComponentInParent<ToggleGroup>();
                // The loop variable is copied because a lambda capturing the for variable directly
                // would see its final value.
                var hotelIndex = i;

                toggle.onValueChanged.AddListener(select =>
                {
                    if (select)
                    {
                        _selectedHotel = toggle;
                    }

                    // Scrolls the selector strip to index/count; for example, the third of five
                    // hotels gives 0.4.
                    scroll
                        .DOHorizontalNormalizedPos(hotelIndex / (float) maps.Length, 0.2f);
                    OnSelectHotel(data.id, select);
                });
                //默认酒店选择
                if (HotelData.HotelId == data.id)
                {
                    selectToggle = toggle;
                }
            }

            // Setting the current hotel's toggle runs its listener, which loads that hotel's store
            // list.
            if (selectToggle != null)
            {
                UITool.SetToggle(selectToggle, true);
            }
        }

        private void OnSelectHotel(int hotelId, bool select)
        {
            if (select)
            {
                _hotelId = hotelId;
                UpdateStoreToyList(hotelId);
            }
        }
    }
}
