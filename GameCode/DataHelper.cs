/*
 * Static helpers that link config data to the saved hotel and player data. It offers extension
 * methods for rooms, quests, item-change subscriptions and saved collections, cost checks that can
 * throw localized exceptions, and grants of coins, gems, managers and plain items. The purchase
 * methods all follow the same order: check the cost with throwing enabled, grant the goods, then
 * charge by adding a negative amount. An HException from those steps becomes a toast and a false
 * result.
 */
using Config;
using Core;
using System;
using System.Collections.ObjectModel;
using UniRx;
using UnityEngine;
using GameCode.Data;

namespace GameCode
{
    public static class DataHelper
    {
        /// <summary>
        /// 获取RoomAgent
        /// </summary>
        public static Room Get(this RoomData data) => RoomManager.instance.FindOfId(data.id);
        
        /// <summary>
        /// 任务是否处于Idle状态或者null
        /// </summary>
        public static bool IsIdle(this QuestData data) => data == null || data.status == QuestStatus.Idle;
        
        /// <summary>
        /// Acts only on a completed quest. When x &gt; 0, the multiplier is applied to a Copy of
        /// the reward rather than to the config's own reward. The result is true even if no reward
        /// could be granted.
        /// </summary>
        public static bool EndQuest(int id, float x = 0)
        {
            if (Data.HotelQuest.IsCompleted(id, out QuestData data))
            {
                data.EndThis();
                Config.PlayerItem reward;
                if (x > 0)
                {
                    reward = data.Config.Reward.Copy();
                    reward.AmountX(x);
                }
                else
                {
                    reward = data.Config.Reward;
                }

                if (AddPlayerItems(reward))
                {
                    UI.UITool.ShowUIStringToast("ReceiveSuccessfully", true);
                }

                if (data.Config.category == QuestCategory.Main)
                {
                    Data.HotelData.Quest.UpdateMainQuest();
                }

                return true;
            }

            return false;
        }

        public static bool EnoughCoin(float value, bool throwException = false) => EnoughCost(PlayerItemType.Coin, value,
            throwException);

        public static bool EnoughGems(float value, bool throwException = false) => EnoughCost(PlayerItemType.Gems, value,
            throwException);

        /// <summary>
        /// Coins are compared as a float, while gems are truncated to int, so 9.9 is checked as 9.
        /// Any other type returns false without throwing, even when asked to throw.
        /// </summary>
        public static bool EnoughCost(PlayerItemType rt, float value, bool throwException = false)
        {
            switch (rt)
            {
                case PlayerItemType.Coin:
                    bool enoughMoney = Data.HotelData.Data.EnoughMoney(value);
                    if (!enoughMoney & throwException)
                        throw LocalizationManager.NewException("NoMoreGold");
                    return enoughMoney;
                case PlayerItemType.Gems:
                    bool enoughGems = Data.PlayerData.Data.EnoughGems((int)value);
                    if (!enoughGems & throwException)
                        throw LocalizationManager.NewException("NoMoreGems");
                    return enoughGems;
                default:
                    return false;
            }
        }

        public static bool EnoughPower(int power, bool throwException = false)
        {
            if (!Data.HotelData.Data.EnoughPower(power))
            {
                if (throwException)
                    throw LocalizationManager.NewException("NoMorePower");
                return false;
            }

            return true;
        }

        public static bool AddPlayerItem(PlayerItemType rt, double num, bool save = true)
        {
            return AddPlayerItem(rt, 0, num, save);
        }

        /// <summary>
        /// lastMoneySource is 1 only during the AddMoney call, so code run inside AddMoney can see
        /// where the money came from. A false result means the type is not handled here, and
        /// AddPlayerItems then grants the entry as a plain item by id.
        /// </summary>
        public static bool AddPlayerItem(PlayerItemType rt, int id, double num, bool save = true)
        {
            switch (rt)
            {
                case PlayerItemType.Coin:
                    Data.HotelData.Data.lastMoneySource = 1;
                    Data.HotelData.Data.AddMoney(num, save);
                    Data.HotelData.Data.lastMoneySource = 0;
                    return true;
                case PlayerItemType.Gems:
                    Data.PlayerData.Data.AddGems((int)num, save);
                    return true;
                case PlayerItemType.Manager:
                    return Data.PlayerData.Data.AddNewOperator(id, save);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Types other than coins and gems return null rather than a subscription, so callers must
        /// check before calling Dispose.
        /// </summary>
        public static IDisposable Subscribe(this PlayerItemType rt, Action onChange)
        {
            switch (rt)
            {
                case PlayerItemType.Coin:
                    return Data.HotelData.Data.Coin.RCoin.Subscribe(d =>
                    {
                        onChange?.Invoke();
                    });
                case PlayerItemType.Gems:
                    return Data.PlayerData.Data.Gems.RGems.Subscribe(d => { onChange?.Invoke(); });
                default:
                    return null;
            }
        }

        public static Type GetRoomDataType(this RoomType roomType)
        {
            return RoomData.TypeMap.GetType((int)roomType);
        }

        /// <summary>
        /// Returns false when nothing was loaded. Loaded entries are appended without clearing the
        /// collection first.
        /// </summary>
        public static bool LoadCollectionData<T>(this Collection<T> collection) where T : SaveData<T>, new()
        {
            var list = SaveData<T>.LoadList();
            if (list == null) return false;
            foreach (T data in list)
            {
                collection.Add(data);
            }

            return true;
        }

        public static void SaveCollectionData<T>(this Collection<T> collection, bool forceDirty = true)
            where T : SaveData<T>, new()
        {
            SaveSystem.instance.SaveManyData<T>(collection, forceDirty);
        }

        public static void DeleteCollectionData<T>(this Collection<T> collection) where T : SaveData<T>, new()
        {
            SaveSystem.instance.DeleteData<T>(collection);
        }

        /// <summary>
        /// Each reward is granted on its own. An exception is logged and skips only that entry, and
        /// hasCoin is not set for it. hasCoin ends up true if at least one entry went through, so
        /// an empty array returns false. hasReward is set only for coin grants and plays the coin
        /// sound once.
        /// </summary>
        public static bool AddPlayerItems(params Config.PlayerItem[] items)
        {
            bool hasReward = false, hasCoin = false;
            foreach (var reward in items)
            {
                try
                {
                    if (AddPlayerItem(reward.type, reward.id, reward.num))
                    {
                        hasReward |= reward.type == PlayerItemType.Coin;
                    }
                    else
                    {
                        Data.PlayerData.Data.AddItem(reward.id, (int)reward.num);
                    }
                }
                catch (Exception ex)
                {
                    Utility.Error(ex, $"AddPlayerItems:{reward}");
                    continue;
                }

                hasCoin = true;
            }

            if (hasReward)
            {
                Singleton<SoundManager>.instance.PlaySfx("Sfx_Coin");
            }

            return hasCoin;
        }
        
        // 购买临时玩具
        public static bool BuyToy(Config.ConfigToy.Data data, int quantity)
        {
            try
            {
                if (!data.IsMap(Data.HotelData.HotelId))
                {
                    return false;
                }
                        
                if (Data.PlayerData.Data.IsToyFull(data.id, true))
                {
                    return false;
                }

                if (EnoughCost(data.costType, data.price, true))
                {
                    Data.PlayerData.Data.AddToy(data, quantity, true);
                    AddPlayerItem(data.costType, - data.price);
                    UI.UITool.ShowUIStringToast("Store/PurchaseSuccess", true);
                    return true;
                }
                return false;
            }
            catch (HException hEx)
            {
                Utility.Warning(hEx, "购买玩具");
                UI.UITool.ShowToastException(hEx);
                return false;
            }
            
        }
        
        // 购买宠物
        public static bool BuyPet(int id, float price)
        {
            try
            {
                if (EnoughCost(PlayerItemType.Gems, price, true))
                {
                    Data.PetData.Add(id);
                    AddPlayerItem(PlayerItemType.Gems, - price);
                    UI.UITool.ShowUIStringToast("Store/PurchaseSuccess", true);
                    return true;
                }
                return false;
            }
            catch (HException hEx)
            {
                Utility.Warning(hEx, "购买宠物");
                UI.UITool.ShowToastException(hEx);
                return false;
            }
            
        }
        
        // 宝石购买
        public static bool GemsBuy(ConfigStore.Data config)
        {
            try
            {
                if (EnoughCost(PlayerItemType.Gems, config.price, true))
                {
                    switch (config.itemType)
                    {
                        case StoreItemType.PetFood:
                            Data.PlayerData.Data.AddItem(config.itemId, config.amount <= 0 ? 1 : config.amount);
                            break;
                        case StoreItemType.Manager:
                            Data.PlayerData.Data.AddNewOperator(config.itemId, true);
                            break;
                        case StoreItemType.Pet:
                            Data.PetData.Add(config.itemId);
                            break;
                    }
                    AddPlayerItem(PlayerItemType.Gems, - config.price);
                    UI.UITool.ShowUIStringToast("Store/PurchaseSuccess", true);
                    return true;
                }
                return false;
            }
            catch (HException hEx)
            {
                Utility.Warning(hEx, "购买宠物");
                UI.UITool.ShowToastException(hEx);
                return false;
            }
            
        }
    }
}
