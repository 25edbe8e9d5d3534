/*
 * Lets the player pick one stat-boosting bag item for the next training of the operator on the
 * parent detail page, which reads SelectedStats when training starts. Awake resolves each button's
 * bag item from its item type and stat type. Show, called from the page's Show, resets the
 * selection and subscribes to selection changes and to school slot additions and replacements.
 * Those subscriptions go into the page's closeDisposable, so they end when the page disables.
 */
using System;
using Config;
using Core;
using GameCode.Data;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UIController = GameCode.UI.UIController;

namespace GameCode.UI
{
    public class UIOperatorTrainItemUsage : MonoBehaviour
    {
        public Button selectedItem;
        public GameObject statsButtonGrid;
        /// <summary>
        /// Set in the inspector; each entry's Item is filled in Awake.
        /// </summary>
        public OpStatsButton[] statsButtons;
        
        /// <summary>
        /// Null means nothing is chosen, and the picker then shows its "Add" state.
        /// </summary>
        public ReactiveProperty<OpStatsButton> SelectedStats { get; } = new ReactiveProperty<OpStatsButton>();
        
        UIOperatorDetailPage _parent;
        OperatorData OperatorData => _parent.Operator;
        
        void Awake()
        {
            _parent = GetComponentInParent<UIOperatorDetailPage>();
            selectedItem.onClick.AddListener(OnClickSelectItem);
            
            foreach (OpStatsButton statsButton in statsButtons)
            {
                statsButton.Item = ConfigBagItem.FindOfTypeAndEffect(statsButton.itemType, (int)statsButton.type);
                statsButton.button.onClick.AddListener(() => OnClickBagItem(statsButton));
            }
        }
        
        public void Show()
        {
            // Reset before subscribing; ReactiveProperty passes its current value to a new
            // subscriber, so the picker shows "Add" at once.
            SelectedStats.Value = null;
            
            SelectedStats.Subscribe(OnSelectItemChange)
                .AddTo(_parent.closeDisposable);
            
            PlayerData.Data.School.Slots.ObserveAdd()
                .Subscribe(e => { UpdateSelectItemButton(); })
                .AddTo(_parent.closeDisposable);
            
            PlayerData.Data.School.Slots.ObserveReplace()
                .Subscribe(e => { UpdateSelectItemButton(); })
                .AddTo(_parent.closeDisposable);
            
            UpdateSelectItemButton();
            ShowStatsButtons(false);
        }
        
        void OnDisable()
        {
        }

        void UpdateSelectItemButton()
        {
            // While the operator trains, the picker is locked and shows the item stored on the
            // slot. It finds that item by casting its effectType to OpStatsType. With no slot, the
            // current selection is left as it is.
            var slot = OperatorData.FindTrainSlot();
            SetSelectedItemInteractable(slot == null);
            
            if (slot != null && slot.itemId != 0)
            {
                var cfg = ConfigBagItem.FindOfId(slot.itemId);
                if (cfg != null)
                {
                    SelectedStats.Value = FindButton((OpStatsType)cfg.effectType);
                }
            }
        }

        void SetSelectedItemInteractable(bool value)
        {
            selectedItem.interactable = value;
            Core.Utility.SetActiveIf(selectedItem.transform.Find("Fx").gameObject, value);
        }
        
        void ShowStatsButtons(bool show)
        {
            // Each time the grid opens, a button is enabled only if the player owns a usable unit
            // of its item; the count shows 0 when none is owned.
            Core.Utility.SetActiveIf(statsButtonGrid, show);
            if (show)
            {
                foreach (OpStatsButton statsButton in statsButtons)
                {
                    // Id 0 is looked up when a button has no config item.
                    var item = PlayerData.Data.FindItem(statsButton.Item?.id ?? 0);
                    statsButton.button.interactable = item != null && item.Usable();
                    statsButton.SetNumber(item?.quantity.Value ?? 0);
                }
            }
        }
        
        OpStatsButton FindButton(OpStatsType type)
        {
            foreach (OpStatsButton statsButton in statsButtons)
            {
                if (statsButton.type == type)
                    return statsButton;
            }
            return null;
        }
        
        void OnSelectItemChange(OpStatsButton stats)
        {
            if (stats == null)
            {
                selectedItem.GetComponent<UIStateHelper>().SetState("Add");
                return;
            }
            
            selectedItem.GetComponent<UIStateHelper>().SetState("Selected");
            selectedItem.transform.Find("Icon").GetComponent<Image>().sprite = stats.GetSprite();
            selectedItem.transform.Find("ItemDesc").GetComponent<Text>().text = stats.Item?.desc;
        }
        
        void OnClickSelectItem()
        {
            if (statsButtonGrid.activeSelf)
            {
                ShowStatsButtons(false);
            }
            else
            {
                ShowStatsButtons(true);
            }
        }
        
        /// <summary>
        /// Choosing an item also closes the grid.
        /// </summary>
        void OnClickBagItem(OpStatsButton button)
        {
            SelectedStats.Value = button;
            ShowStatsButtons(false);
        }
        
        [Serializable]
        public class OpStatsButton
        {
            public OpStatsType type;
            public PlayerItemType itemType;
            public Button button;
            
            public ConfigBagItem.Data Item { get; set; }
            
            public Sprite GetSprite()
            {
                return button.transform.Find("Icon").GetComponent<Image>().sprite;
            }
            
            public void SetNumber(int num)
            {
                // Shows the count as "x3", for example, and the effect child only when the count
                // is above zero.
                button.transform.Find("Num").GetComponent<TextMeshProUGUI>().text = "x" + num;
                Core.Utility.SetActiveIf(button.transform.Find("Fx").gameObject, num > 0);
            }
        }
    }
}
