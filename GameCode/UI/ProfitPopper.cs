/*
 * Spawns profit popups from a pool sized to 16 items. Init must run before Pop, and Clear destroys
 * every pooled instance.
 */
using Config;
using Core;
using UnityEngine;

namespace GameCode.UI
{
    [System.Serializable]
    public class ProfitPopper
    {
        [System.Serializable]
        public class UIProfitPopPool : UIListItemPool<UIProfitPopup> {}
        
        [SerializeField] private UIProfitPopPool pool;

        public void Init()
        {
            pool.Init(16);
        }

        public void Pop(RoomType roomType, float value)
        {
            // Each call spawns one popup and sets its room type and amount.
            var inst = pool.SpawnItem();
            inst.UpdateStatus(roomType, value);
        }

        public void Clear()
        {
            pool.pool.DestroyAll();
        }
    }
}
