/*
 * Jigsaw collection screen: a row of hotel toggles picks a map, and a two-page list shows either
 * that map's jigsaws still being collected or the finished ones, each as a card with a preview.
 * Picking a hotel stores its id and refreshes the current page. The page's fill methods rebuild a
 * backing list and set the scroll view's item count, and OnFillCards then reads that list by
 * index. Clicking a card opens an overview with a larger image and a piece count, and the list
 * stays hidden until the overview closes.
 */
using System.Collections.Generic;

using DG.Tweening;

using Config;
using Core;
using GameCode.Data;

using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIJigsaw : UIController<UIJigsaw>
    {
        /// <summary>
        /// Values are cast to int and compared with page.Page in OnFillCards, so their order must
        /// match the page indices.
        /// </summary>
        public enum Page
        {
            Collecting,
            Collected
        }

        public UIListItemTogglePool hotelSelectors;
        public UITogglePage page;
        public ScrollView cardView;
        public GameObject listPane;
        public GameObject overviewPane;
        public Animation overviewAnim;
        public Text overviewText;
        public JigsawImage overviewImage;
        public Button closeButton;
        
        /// <summary>
        /// Last hotel toggle the user turned on; it is selected again when the screen reopens.
        /// </summary>
        private Toggle _selectedHotel;
        private int _hotelId = 0;
        private List<ConfigJigsaw.Data> _jigsawConfigs;
        private readonly List<JigsawData> _jigsawData = new List<JigsawData>();

        protected override void OnAwake()
        {
            page.Init<Page>(this);
            cardView.onItemRender.AddListener(OnFillCards);
            overviewAnim.Init(overviewPane.transform);
            closeButton.onClick.AddListener(Close);
        }

        protected override void OnOpen()
        {
            ShowJigsawPane(true);
            UpdateHotelSelectors();
        }

        private void ShowJigsawPane(bool show, bool tween = false)
        {
            if (tween)
            {
                if (!show)
                {
                    // When hiding with a tween, the pane is deactivated only after the close
                    // animation ends; when showing, it is activated first so the popup can play.
                    anim.Close(() =>
                    {
                        Utility.SetActiveIf(listPane, false);
                    });
                }
                else
                {
                    Utility.SetActiveIf(listPane, true);
                    anim.Popup();
                }
            }
            else
            {
                Utility.SetActiveIf(listPane, show);
            }
        }

        private void OnFillCards(int index, Transform item)
        {
            var card = item.GetComponent<UIJigsawCard>();

			// page.Page decides which backing list the index refers to; the collected page passes
			// the saved data's config, so both pages use the config-based card.
			switch (page.Page) 
            {
				case (int)Page.Collecting:
					{
						var config = _jigsawConfigs[index];
						card.UpdateCard(config);
					}
                    break;

				case (int)Page.Collected:
					{
						var data = _jigsawData[index];
						card.UpdateCard(data.Config);
					}
                    break;
            }
        }

        private void UpdateHotelSelectors()
        {
            // The toggles are built only once; later opens just re-apply the saved selection.
            if (hotelSelectors.Initialized)
            {
                if (_selectedHotel)
                {
                    UITool.SetToggle(_selectedHotel, true);
                }
                return;
            }

            Toggle temp = null;
            var configs = ConfigMap.FindAll();
            hotelSelectors.Init(configs.Length);

            for (var i = 0; i < configs.Length; i++)
            {
                var config = configs[i];
                var go = hotelSelectors.SpawnItem();

                UITool.SetHotelIconImage(go.GetComponent<Image>(), config.id);
                var toggle = go.GetComponent<Toggle>();
                var scroll = go.GetComponentInParent<ScrollRect>();
                toggle.group = go.GetComponentInParent<ToggleGroup>();
                // Per-iteration copy of the loop index for the closure, so each toggle scrolls to
                // its own position.
                int _hotelIndex = i;
                toggle.onValueChanged.AddListener(select =>
                {
                    if (select)
                    {
                        _selectedHotel = toggle;
                    }

                    // Scrolls the hotel bar to index/count, so the third of four hotels (index 2)
                    // goes to 0.5; this runs on deselect too, but only a select changes the hotel.
                    scroll.DOHorizontalNormalizedPos(_hotelIndex / (float)configs.Length, 0.2f);
                    OnSelectHotel(config.id, select);
                });

                // The current hotel's toggle is switched on after the loop, so it starts selected
                // by default.
                if (HotelData.HotelId == config.id)
                {
                    temp = toggle;
                }
            }

            if (temp != null)
            {
                UITool.SetToggle(temp, true);
            }
        }

        private void OnSelectHotel(int hotelId, bool select)
        {
            if (select)
            {
                _hotelId = hotelId;
                page.Refresh();
            }
        }

        private void OnCollectingEnter()
        {
            var configs = ConfigJigsaw.FindOfMap(_hotelId);
            // Entries for which JigsawData.Max returns true are dropped; the collected page
            // instead lists saved data with IsMax set for this map.
            configs.RemoveAll(c => JigsawData.Max(c.id));
            _jigsawConfigs = configs;

            // The count is set only after _jigsawConfigs is assigned, because OnFillCards indexes
            // that list.
            cardView.numItems = (uint)configs.Count;
        }

        private void OnCollectedEnter()
        {
            // Rebuilt from the whole save collection on each entry, keeping only data with IsMax
            // set whose config belongs to the selected hotel.
            _jigsawData.Clear();
            foreach (var data in ListSaveData<JigsawData>.Collection)
            {
                if (data.IsMax && data.Config.mapId == _hotelId)
                {
                    _jigsawData.Add(data);
                }
            }
            cardView.numItems = (uint)_jigsawData.Count;
        }

        public void ShowOverview(int id)
        {
            var config = ConfigJigsaw.FindOfId(id);
            // The title reads name(collected/total), for example "Name(3/9)".
            overviewText.text = config.name + "(" + JigsawData.Count(id) + "/" + config.TotalPieceCount + ")";
            overviewImage.config = config;
            overviewImage.Draw();

            // The list hides and the overview pops up together; HideOverview reverses this once
            // the overview's close animation ends.
            ShowJigsawPane(false, true);
            overviewPane.SetActive(true);
            overviewAnim.Popup();
        }

        public void HideOverview()
        {
            overviewAnim.Close(() =>
            {
                ShowJigsawPane(true, true);
                overviewPane.SetActive(false);
            });
        }
    }
}
