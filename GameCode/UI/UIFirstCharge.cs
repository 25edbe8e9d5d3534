/*
 * Shows the first-charge offer: the reward items from the store's FirstCharge entry, a button that
 * opens the store, and a receive button. The view state comes from the FirstCharge achievement and
 * is refreshed each time the panel gains focus, so it updates after a visit to the store. Rewards
 * can be claimed only when that achievement is Complete; claiming grants the items, ends the
 * achievement and closes the panel.
 */
using Config;
using GameCode.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIFirstCharge : UIController<UIFirstCharge>
    {
        private UIStateHelper _state;

        public Button buttonJump;

        public Button buttonReceive;

        public Transform[] items;

        private AchievementData _firstCharge;



        protected override void OnAwake()
        {
            _state = GetComponent<UIStateHelper>();
            buttonJump.onClick.AddListener(OnClickJumpStore);
            buttonReceive.onClick.AddListener(OnClickReceive);
        }

        protected override void OnOpen()
        {
            UpdateRewardItems();
        }

        protected override void OnFocus(bool focus)
        {
            if (focus)
            {
                UpdateInfo();
            }
        }

        /// <summary>
        /// A missing achievement is shown in the same state as Idle; any other status selects the
        /// state with the same name as the status.
        /// </summary>
        private void UpdateInfo()
        {
            _firstCharge = PlayerData.Data.FindAchievement(AchievementType.FirstCharge);
            if (_firstCharge == null || _firstCharge.Status == QuestStatus.Idle)
            {
                _state.SetState(nameof(QuestStatus.Idle));
            }
            else
            {
                _state.SetState(_firstCharge.Status.ToString());
            }
        }

        /// <summary>
        /// Fills the i-th slot transform from the i-th configured reward, using its "Num" text (for
        /// example "x5") and its "Icon" image.
        /// </summary>
        private void UpdateRewardItems()
        {
            var items = ConfigStore.FindOfType(StoreItemType.FirstCharge);
            if (items != null)
            {
                for (int i = 0; i < items.Items.Length; i++)
                {
                    var item = this.items[i];
                    var playerItm = items.Items[i];
                    item.Find("Num").GetComponent<TextMeshProUGUI>().text = "x" + playerItm.num;
                    UITool.SetImageSprite(item.Find("Icon").GetComponent<Image>(), AssetHelper.PlayerItemIcon(playerItm));
                }
            }
        }
        
        
        private void OnClickJumpStore()
        {
            UIStore.OpenStore(store =>
            {
                // Marks this panel as the source of the store visit.
                store.Source = typeof(UIFirstCharge);
            });
        }

        /// <summary>
        /// _firstCharge is set only by UpdateInfo on focus, so before the first focus this does
        /// nothing. Any status other than Complete is ignored.
        /// </summary>
        private void OnClickReceive()
        {
            if (_firstCharge == null)
            {
                return;
            }
            if (_firstCharge.Status == QuestStatus.Complete)
            {
                var items = ConfigStore.FindOfType(StoreItemType.FirstCharge);
                if (items != null)
                {
                    DataHelper.AddPlayerItems(items.Items);
                }
                PlayerData.Data.EndAchievement(_firstCharge);
                UITool.ShowUIStringToast("ReceiveSuccessfully",true);
                Close();
            }
        }
    }
}
