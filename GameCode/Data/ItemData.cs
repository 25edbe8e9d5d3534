/*
 * Saved state of one room item: its config id, level, room and location, plus a rental that raises
 * it to a given next level for a time. Level changes go through OnLevelUp, which swaps the id,
 * level and cached config together. LevelUp pays for an upgrade. Rent borrows a higher level, and
 * a subscription to the rental lowers the item back when the time runs out, while BuyRentedItem
 * pays to keep the level. OnLoad restores a running rental, or undoes one that expired while the
 * game was closed.
 */
using System;
using Config;
using Core;
using UniRx;
using UnityEngine;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Hotel, array = true)]
    [ES3Serializable]
    public class ItemData : SaveData<ItemData>
    {
        [ES3Serializable]
        public int locateId;

        [ES3Serializable]
        public int id;

        [ES3Serializable]
        public int level;

        [ES3Serializable]
        public int roomId;

        [ES3Serializable]
        public RentData rent = new RentData();

        /// <summary>
        /// Static, so it is shared by every item and reflects only the most recent OnLoad.
        /// </summary>
        public static bool rentalReturned;

        public bool Unlocked => level > 0;
        
        public bool HasGain => Unlocked;

        private readonly LazyDataDefault<RoomData> _roomData = new LazyDataDefault<RoomData>(i => HotelData.Data.FindRoomData(i));

        private ConfigItem.Data _config;

        private IDisposable _rentSubscriber;

        public bool MaxLevel => Config.IsMaxLevel;
        public bool Rentable => Config.costType == PlayerItemType.Gems;

        public ConfigItem.Data MaxLevelConfig => Config.GetMaxLevel;

        public ConfigItem.Data Config
        {
            // The config is looked up by id once and cached, and OnLevelUp replaces the cache when
            // the id changes.
            get { return _config ??= ConfigItem.FindOfId(id); }
            set => _config = value;
        }


        public RoomData RoomData => _roomData.Get(roomId);

        public override void OnCreate()
        {
            base.OnCreate();
            rent.SetMinute(ConfigVariable.GetVideoRentItemTime());
        }

        public override void OnLoad()
        {
            base.OnLoad();

            // Set before rent.OnLoad, which needs the length to tell whether the rental has run
            // out.
            rent.SetMinute(ConfigVariable.GetVideoRentItemTime());

            // A rental that ran out while the game was closed is undone and only marked dirty, not
            // saved. A rental still running gets its return subscription back.
            rentalReturned = rent.OnLoad();
            if (rentalReturned)
            {
                OnRentReturn(false);
                IsDirty = true;
            }
            else
            {
                if (InRent())
                    SubscribeRent();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            rent.OnDispose();
        }

        public bool NeedReturn()
        {
            return rent.NeedReturn();
        }

        public bool InRent()
        {
            return InRent(out _);
        }

        public bool InRent(out float timeLeft)
        {
            return rent.InRent(out timeLeft);
        }

        public void Rent(ConfigItem.Data next)
        {
            rent.Rent();
            // The level before the rental is kept so that the return can restore it.
            var prevConfig = Config;
            OnLevelUp(next);
            HotelData.Data.RecalculatePowerStatus();
            ClassSingleton<Telecaster>.instance.SendT(Msg.RoomItemRent, this);
            this.Save();

            SubscribeRent(prevConfig);
        }

        private void SubscribeRent(ConfigItem.Data prevConfig = null)
        {
            _rentSubscriber?.Dispose();
            // Every rental change fires this handler, and only a change to not-in-rent lowers the
            // item. Without a captured config, as after loading, the level below the current one
            // is used.
            _rentSubscriber = rent.OnChange.Subscribe(r =>
            {
                if (r.InRent() == false)
                {
                    OnRentReturn(prevConfig ?? Config.PrevLevel);
                    HotelData.Data.RecalculatePowerStatus();
                }
            });
        }

        /// <summary>
        /// Power needs recomputing only when the power cost changes, or when a Power-gain
        /// item's gain changes. A null next level gives false.
        /// </summary>
        private bool IsPowerChange(ConfigItem.Data next)
        {
            if (next == null) return false;
            
            if(Config.gainType == GainType.Power
                && Mathf.Approximately(Config.gain, next.gain) == false)
                return true;
            
            if (Config.powerCost != next.powerCost)
                return true;

            return false;
        }

        /// <summary>
        /// The cost and the power change are read from the current level before OnLevelUp replaces
        /// Config. The charge and the Coin check that follow read the new level's cost type.
        /// </summary>
        public void LevelUp(ConfigItem.Data next)
        {
            var costValue    = GetLevelUpCost(Config);
            var onceLevelCost = Config.levelUpCost; 
            var isPowerChange = IsPowerChange(next);

            // upgrade data
            OnLevelUp(next);
            if(isPowerChange)
                HotelData.Data.RecalculatePowerStatus();
            // consume resource
            DataHelper.AddPlayerItem(Config.costType, -costValue);

            // add to hotel cost
            if (Config.costType == PlayerItemType.Coin)
            {
                HotelData.Data.AddPlayerCost(onceLevelCost);
            }

            ClassSingleton<Telecaster>.instance.SendT(Msg.RoomItemLevelUp, this);

            this.Save();
        }

        public void BuyRentedItem()
        {
            // The rented level is the current one. The price is the level-up cost of the level
            // below, the same amount LevelUp would have charged to reach it.
            var prevConfig = Config.PrevLevel;
            float costValue = GetLevelUpCost(prevConfig);
            float onceLevelCost = prevConfig.levelUpCost;

            DataHelper.AddPlayerItem(prevConfig.costType, -costValue);

            if (Config.costType == PlayerItemType.Coin)
            {
                HotelData.Data.AddPlayerCost(onceLevelCost);
            }

            // The subscription is dropped before Return, so the change that Return fires does not
            // lower the bought item.
            _rentSubscriber?.Dispose();
            rent.Return();
            this.Save();
        }

        public override string ToString()
        {
            return $"Id:{id} Room:{roomId} Level:{level}";
        }

        public void OnLevelUp()
        {
            OnLevelUp(ConfigItem.FindNextLevel(id));
        }

        public void OnLevelUp(ConfigItem.Data nextConfig)
        {
            // The id changes with the level because each level has its own config entry, and
            // caching nextConfig avoids a fresh lookup.
            IsDirty = true;

            id = nextConfig.id;
            level = nextConfig.level;
            _config = nextConfig;
        }

        public void OnRentReturn(bool save = true)
        {
            OnRentReturn(Config.PrevLevel, save);
        }

        public void OnRentReturn(ConfigItem.Data prevConfig, bool save = true)
        {
            OnLevelUp(prevConfig);
            this.SaveOrDirty(save);
        }

        public override int Id => id;

        public ItemType ItemType => Config.itemType;

        /// <summary>
        /// Built from roomId and locateId, not id, so the file name stays the same across level
        /// changes.
        /// </summary>
        public override string SaveFile => TypePath + "/" + roomId + "_" + locateId;

        public float GetLevelUpCost()
        {
            return GetLevelUpCost(Config);
        }

        /// <summary>
        /// Only Coin costs pass through the room's cost reducer.
        /// </summary>
        public float GetLevelUpCost(ConfigItem.Data data)
        {
            float cost = data.levelUpCost;
            // The reducer adjusts cost in place through ref.
            if (data.costType == PlayerItemType.Coin)
                RoomData.itemLevelCostReducer.Value(ref cost);

            return cost;
        }

        public bool TryLevelUp(out ConfigItem.Data nextItemConfig)
        {
            // A missing next level is a config error and throws instead of returning false.
            nextItemConfig = ConfigItem.FindNextLevel(id);
            if (nextItemConfig == null)
            {
                Dbg.ErrorT(this, "道具升级,下级配置未找到: " + Config.nextLevelId);
                throw LocalizationManager.NewException("ConfigError");
            }

            var levelUpCost = GetLevelUpCost();
            // Checks the current level's cost against the next level's cost type, which matches
            // what LevelUp charges after OnLevelUp.
            if (!DataHelper.EnoughCost(nextItemConfig.costType, levelUpCost, true))
            {
                return false;
            }

            // Only the extra power of the next level must be free, e.g. going from a cost of 3 to
            // 5 needs 2.
            if (!DataHelper.EnoughPower(nextItemConfig.powerCost - Config.powerCost, true))
            {
                return false;
            }

            return true;
        }
    }
}
