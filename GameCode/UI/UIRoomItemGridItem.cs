/*
 * One toggle cell in the room item grid. UpdateStatus draws the item's icon, level and lock or
 * upgrade badges, and the toggle's checked state swaps the frame sprite and forwards a selection
 * to the owning UIRoom. Owner and Item must be set before UpdateStatus or any toggle change.
 */
using Config;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIRoomItemGridItem : MonoBehaviour, IPoolGameObject, IPoolReset
    {
        /// <summary>
        /// NonSerialized because it is looked up in Awake from the same GameObject, not set in the
        /// inspector.
        /// </summary>
        [System.NonSerialized] public Toggle toggle;

        public Image            itemIcon;
        public Color            selectedItemIconColor;
        public Image            selectImage;
        public GameObject       upgradeIcon;
        public GameObject       unlockIcon;
        public GameObject       levelIcon;
        public Text             levelText;
        public Sprite           lockedSprite;
        public Sprite           selectedSprite;
        public Sprite           unselectSprite;

        public UIRoom    Owner { get; set; }
        public RoomItem  Item  { get; set; }

        void Awake()
        {
            toggle = GetComponent<Toggle>();
        }

        public void Select()
        {
            UITool.SetToggle(toggle, true, true);
        }

        public void OnCheckValueChange(bool check)
        {
            if (check)
            {
                selectImage.sprite = selectedSprite;
                // Only gem-priced items get the selected icon tint, and unchecking always resets
                // the tint to white.
                if (Item.ItemConfig.costType == PlayerItemType.Gems)
                {
                    itemIcon.color = selectedItemIconColor;
                }
                // A check is forwarded to the owner, which updates the shared selection and the
                // info panel.
                Owner.SelectGridItem(Item);
            }
            else
            {
                // An unchecked cell shows the locked frame until its item is unlocked.
                selectImage.sprite = Item.Unlocked ? unselectSprite : lockedSprite;
                itemIcon.color = Color.white;
            }
        }

        /// <summary>
        /// Cells without item data are left as they were. The default init = true always ends in
        /// the unselected look, while init = false with the toggle on re-runs the selection, which
        /// reaches Owner.SelectGridItem.
        /// </summary>
        public void UpdateStatus(bool init = true)
        {
            if (Item.ItemData == null) return;
            UITool.SetRoomItemIconImage(itemIcon, Item.ItemIconType);
            if (Item.Unlocked)
            {
                // The upgrade badge shows only below max level.
                upgradeIcon.SetActive(!Item.ItemData.MaxLevel);
                unlockIcon.SetActive(false);
                levelIcon.SetActive(true);
                levelText.text = Item.ItemData.level.ToString();
            }
            else
            {
                upgradeIcon.SetActive(false);
                unlockIcon.SetActive(true);
                levelIcon.SetActive(false);
            }

            OnCheckValueChange(!init && toggle.isOn);
        }

        #region 接口实现

        /// <summary>
        /// Explicit interface member that hands the pool this component's GameObject.
        /// </summary>
        GameObject IPoolGameObject.gameObject => gameObject;

        public void PoolReset(bool init, int index)
        {
        }
        #endregion
    }
}
