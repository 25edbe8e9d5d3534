/*
 * Builds the hotel selection list from the standard maps and shows the player's star total. Awake
 * gathers the configs once and sizes the item pool to them. Each open rebuilds one card per
 * config, unlocks it through IsHotelUnlocked against the current star count, and hangs a red-dot
 * leaf on each card. OnUpdate passes the frame time to every active card so their countdowns keep
 * running.
 */
using Config;
using Core;
using GameCode.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIHotelSelector : UIController<UIHotelSelector>
    {
        public Text totalStars;
        
        [System.Serializable]
        public class UISelectHotelItemPool : UIListItemPool<UISelectHotelItem> { }
        public UISelectHotelItemPool itemPool;

        private ConfigMap.Data[] _mapConfigs;

        protected override void OnAwake()
        {
            _mapConfigs = ConfigMap.FindAllOf(MapType.Standard);
            // The pool is sized here once; OnOpen assumes _mapConfigs was filled by this call.
            itemPool.Init(_mapConfigs.Length);
        }

        /// <summary>
        /// The checks run in priority order, so a WIP map stays locked even with saved data, enough
        /// stars or a purchase. For example, with openStar 10 and 12 stars the third check unlocks
        /// it.
        /// </summary>
        private bool IsHotelUnlocked(ConfigMap.Data config, int stars)
        {
            if (config.WIP) return false;
            if (HotelData.HasHotelData(config.id)) return true;    // 兼容逻辑，如果有酒店存档直接开启
            if (stars >= config.openStar) return true;
            var storeConfig = ConfigStore.FindMap(config.id);
            if (storeConfig != null && PurchaseData.HasPurchased(storeConfig.storeId)) return true;
            return false;
        }

        protected override void OnOpen()
        {
            var totalStar = 0;
            var currentStar = 0;
            (totalStar, currentStar) = HotelData.CountingStars(_mapConfigs);
            // Clearing first keeps repeated opens from stacking duplicate cards.
            itemPool.Clear();
            foreach (var hotel in _mapConfigs)
            {
                var item = itemPool.SpawnItem();
                item.Config = hotel;
                if (IsHotelUnlocked(hotel, currentStar))
                {
                    item.Stars = HotelData.GetStarOfHotel(hotel.id);
                    item.Unlocked = true;
                }
                else
                {
                    item.Unlocked = false;
                }
                item.UpdateItem();
                // Each hotel gets its own red-dot node keyed by its id, attached to its card at an
                // offset of (20, -20).
                ClassSingleton<RedDotSystem>.instance.AddNode("SelectHotel", $"NewHotel:{hotel.id}", "UIMain/SelectHotelButton")
                    .AddLeave(item, new Vector2(20, -20));
            }

            totalStars.text = $"{currentStar}/{totalStar}";
        }
        
        public override void OnUpdate(float deltaTime)
        {
            foreach (var item in itemPool.pool.UsingItems)
            {
                item.OnUpdate(deltaTime);
            }
        }
    }
}
