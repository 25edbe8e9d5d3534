/*
 * Reward panel that shows one item at a time, switching the UIStateHelper state to "Price" for
 * currency, "Manager" for an operator with a 3D model, or "Item" for a bag item with icon and
 * count. Callers queue items with AddReward and call ShowFirstReward. Closing runs RewardChain,
 * which drops the shown item and reopens the panel with the rest, so a queue of three rewards
 * produces three openings.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace GameCode.UI
{
    public class UIReward : UIController<UIReward> 
    {
        /// <summary>
        /// The queue is handed by reference to the next opening in RewardChain.
        /// </summary>
        private List<Config.PlayerItem> _rewardItems = new List<Config.PlayerItem>(16);
        /// <summary>
        /// Set only when SetReward(PlayerItem) runs with a non-empty queue; null means no queued
        /// item is on screen.
        /// </summary>
        private Config.PlayerItem _currRewardItem;
        private UIStateHelper _state;
        public Text title; // 标题，根据奖励来源变化
        public Text itemName; // 物品名称
        /// <summary>
        /// 奖励的是金币
        /// </summary>
        [Header("奖励的是金币")]
        public GameObject price;
        public UIModel3DOperator operatorModel;
        public Image itemIcon;
        public TextMeshProUGUI itemQuantity;

        /// <summary>
        /// 打开奖励面板
        /// </summary>
        /// <param name="complete">奖励面板就绪时的回调</param>
        public static void OpenReward(Action<UIReward> complete = null)
        {
            OpenUI(ctrl =>
            {
                UITool.GetLocalizedText("UIQuest", "Reward", ctrl.SetTitle);
                complete?.Invoke(ctrl);
            });
        }
        protected override void OnAwake()
        {
            _state = GetComponent<UIStateHelper>();
        }

        protected override void OnOpen()
        {
        }

        public override void Close()
        {
            // RewardChain is given to CloseUI as its callback, so the chain continues as this
            // panel closes.
            CloseUI(false, RewardChain);
        }
        
        private void RewardChain()
        {
            // When nothing from the queue was shown, for example after a direct SetReward(type,
            // id, amount), the whole queue is dropped.
            if (_rewardItems.Count <= 0 || _currRewardItem == null)
            {
                ClearRewardsChain();
                return;
            }
            _rewardItems.Remove(_currRewardItem);
            _currRewardItem = null;
            // Trace: with [A, B] showing A, closing removes A and reopens showing B; closing again
            // removes B, leaves the list empty and opens nothing.
            if (_rewardItems.Count > 0)
            {
                OpenUI(reward =>
                {
                    reward._rewardItems = _rewardItems;
                    reward.ShowFirstReward();
                });
            }
        }
        
        private void ClearRewardsChain()
        {
            _rewardItems.Clear();
            _currRewardItem = null;
        }
        
        public void SetTitle(string titleName)
        {
            title.text = titleName;
        }

        public void AddReward(Config.PlayerItemType type, int id, float amount = 0)
        {
            _rewardItems.Add(new Config.PlayerItem
            {
                type = type,
                id = id,
                num = amount
            });
        }

        public void ShowFirstReward()
        {
            if (_rewardItems.Count <= 0) return;
            SetReward(_rewardItems[0]);
        }
        
        /// <summary>
        /// 只有上面有奖励的时候才需要调用
        /// 奖励界面还是单线程吧，这种情况发生的概率很小
        /// </summary>
        /// <param name="rewardItem"></param>
        public void SetReward(Config.PlayerItem rewardItem)
        {
            if (_rewardItems.Count > 0)
            {
                _currRewardItem = rewardItem;
            }

            SetReward(rewardItem.type, rewardItem.id, rewardItem.num);
        }
        
        public void SetReward0(Config.PlayerItemType type, float amount)
        {
            SetReward(type, 0, amount);
        }
        public void SetReward(Config.PlayerItemType type, int id, float amount = 0f)
        {
            string reward;
            // For a type that matches none of the three cases, the name is null and the state
            // stays as it was.
            if (Config.PlayerItemUtility.IsPriceType(type))
            {
                UITool.SetPrice(price, type, amount);
                reward = LocalizationManager.GetString(type.ToString());
                _state.SetState( "Price");
            }
            else if (type == Config.PlayerItemType.Manager)
            {
                var config = Config.ConfigOperator.FindOfId(id);
                operatorModel.Instantiate(config.path);
                reward = config.name;
                _state.SetState( "Manager");
            }
            else if (Config.PlayerItemUtility.IsBagItemType(type))
            {
                var config = Config.ConfigBagItem.FindOfId(id);
                reward = config.name;
                // The amount is truncated, so 2.7 shows as "x2".
                itemQuantity.text = "x" + ((int) amount).ToString();
                UITool.SetImageSprite(itemIcon, AssetHelper.PlayerItemIcon(config.res));
                _state.SetState( "Item");
            }
            else
            {
                reward = null;
            }

            itemName.text = reward;
        }

        public override bool IsUpdate => true;

        public override void OnUpdate(float deltaTime)
        {
            // The model is updated each frame only in the Manager state.
            if (_state.IsState("Manager"))
                operatorModel.UpdateModel();
        }

        private void OnDisable()
        {
            operatorModel.UnSpawn();
        }
    }
}
