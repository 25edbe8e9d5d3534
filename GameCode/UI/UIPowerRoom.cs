/*
 * Fills the power room's tabs: one tab shows the hotel's total power supply, and the other two
 * list pooled usage rows for guest rooms or for service rooms. Each page handler acts only when
 * its page opens, and each listing recycles the pool before spawning rows, so rows never pile up.
 */
using Config;
using Core;
using GameCode.Data;
using UnityEngine;

namespace GameCode.UI
{
    public class UIPowerRoom : MonoBehaviour
    {
        public Transform            layout;
        public UIPowerRoomUsageItem powerItemPrefab;
        public UnityEngine.UI.Text  totalPower;

        private ComponentPool<UIPowerRoomUsageItem> _itemPool;

        private void Awake()
        {
            _itemPool = new ComponentPool<UIPowerRoomUsageItem>();
        }

        public void OpenRoomItemPage(bool open)
        {
            if (!open) return;

            UpdateRoomPowerSupplyValue();
        }

        private void UpdateRoomPowerSupplyValue()
        {
            // "f0" rounds to a whole number, so 1234.6 shows as 1235.
            totalPower.text = HotelData.Data.totalPowerSupply.Value.ToString("f0");
        }

        public void OpenBedroomsPowerPage(bool open)
        {
            if (!open) return;

            ListBedroomsPowerStatus();
        }

        public void OpenServeRoomsPowerPage(bool open)
        {
            if (!open) return;

            ListServeRoomsPowerStatus();
        }

        private UIPowerRoomUsageItem SpawnItem()
        {
            return _itemPool.Spawn(powerItemPrefab, layout, false);
        }

        private void ListBedroomsPowerStatus()
        {
            // The bedroom and service lists share one pool, so switching tabs replaces the rows.
            _itemPool.RecycleAll();

            foreach (var room in RoomManager.instance.Rooms)
            {
                if (room.RoomType == RoomType.GuestRoom) SpawnItem().SetItem(room);
            }
        }

        private void ListServeRoomsPowerStatus()
        {
            _itemPool.RecycleAll();

            foreach (var room in RoomManager.instance.Rooms)
            {
                // Service list takes every room that is neither a bedroom nor a power room.
                if (room.RoomType != RoomType.GuestRoom && room.RoomType != RoomType.PowerRoom) SpawnItem().SetItem(room);
            }
        }

        /// <summary>
        /// Has no caller in this class. UIRoom sends "OnRoomItemLevelUp" by SendMessage after an
        /// item levels up, and a component with this method on the same GameObject refreshes the
        /// supply total.
        /// </summary>
        private void OnRoomItemLevelUp()
        {
            UpdateRoomPowerSupplyValue();
        }
    }
}
