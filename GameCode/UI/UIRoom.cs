/*
 * Drives the room panel. AsRoom binds a room, picks the UI state for its type and refreshes the
 * header, title and employee tab. The service page builds a pooled grid of the room's non-static
 * items, and selecting a grid item fills the shared info panel. Level-up, rent-buy, hire and fire
 * go through game managers, and their callbacks refresh the header and the affected grid item or
 * employee page. Room must be set by AsRoom before either page opens.
 */
using System.Linq;
using Config;
using Core;
using GameCode.Data;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GameCode.UI
{
    public class UIRoom : UIController<UIRoom>
    {
        [System.Serializable]
        public class UIRoomItemPool : UIListItemPool<UIRoomItemGridItem>
        {
        }

        [SerializeField] private Text           title;
        [SerializeField] private UIRoomItemPool gridItemPool;
        [SerializeField] private UIRoomItemInfo roomItemInfo;
        [SerializeField] private UIHireAndFire  hireAndFire;
        [SerializeField] private UIRoomHeadInfo headInfo;
        [SerializeField] private Image          roomIcon;
        [SerializeField] private Toggle         serviceToggle;
        [SerializeField] private Toggle         employeeToggle;

        private UIStateHelper _stateHelper;

        public Room Room { get; set; }

        protected override void OnAwake()
        {
            _stateHelper = GetComponent<UIStateHelper>();
            gridItemPool.Init(32);
            roomItemInfo.OnInit();
        }

        private void InitItemGridItems(RoomItem[] items)
        {
            gridItemPool.pool.RecycleAll();

            // Static items never get a grid cell. With none left, the pool stays empty and nothing
            // is selected.
            var roomItems = items.Where(item => !item.IsStatic).ToList();
            if (roomItems.Count <= 0) return;

            // The order comes from RoomItem's own comparison.
            roomItems.Sort();

            for (var index = 0; index < roomItems.Count; index++)
            {
                var roomItem = roomItems[index];
                if (roomItem.IsStatic) continue;

                var item = gridItemPool.SpawnItem();
                item.Item   = roomItem;
                item.Owner  = this;
                item.toggle.@group = gridItemPool.layout.GetComponent<ToggleGroup>();
                // UpdateStatus with its default argument draws each cell as unselected, and the
                // loop below then selects one.
                item.UpdateStatus();
            }

            // With no current selection the first cell is picked. Otherwise the cell holding the
            // globally selected item is re-selected, so reopening the page keeps the user's
            // choice.
            foreach (var gridItem in gridItemPool.pool)
            {
                if (SelectedRoomItem == null)
                {
                    gridItem.Select();
                    break;
                }

                if (gridItem.Item == SelectedRoomItem)
                {
                    gridItem.Select();
                }
            }
        }

        private void SetRoomTitle()
        {
            UITool.SetRoomName(title, Room.roomData);
        }

        //设置服务页面或业务页面
        public void AsRoom(Room room)
        {
            Room = room;
            // Power rooms skip both the UI state change and the header refresh.
            switch (Room.RoomType)
            {
                case RoomType.GuestRoom:
                    // Guest rooms keep whatever UI state was set before.
                    headInfo.UpdateInfo(Room);
                    break;
                case RoomType.PowerRoom:
                    break;
                case RoomType.ParkingRoom:
                    SetUIState("Parking");
                    headInfo.UpdateInfo(Room);
                    break;
                default:
                    SetRoomServiceTabIcon(Room.RoomType);
                    SetUIState("Default");
                    headInfo.UpdateInfo(Room);
                    break;
            }

            SetRoomTitle();

            UpdateEmployeeToggleState();
        }

        private void UpdateEmployeeToggleState()
        {
            // Rooms whose config needs no employees hide the employee tab entirely.
            employeeToggle.gameObject.SetActive(Room.Config.NeedEmployee);
        }

        private void SetRoomServiceTabIcon(RoomType roomType)
        {
            UITool.SetRoomIconImage(roomIcon, roomType, false);
        }

        public Button FindLevelUpButton()
        {
            return roomItemInfo.levelUpButton;
        }

        public Button FindEmployeeHireButton()
        {
            return hireAndFire.hireButton;
        }

        private void SetUIState(string state)
        {
            // The state helper is optional, so a room panel without one just skips state changes.
            if (_stateHelper) _stateHelper.SetState(state);
        }

        protected override void OnClose(bool destroy)
        {
            gridItemPool.pool.RecycleAll();

            // The item selection is cleared only on a normal close. On destroy the pool is
            // recycled and nothing is unselected.
            if (!destroy && SelectedRoomItem != null)
                SelectedRoomItem.OnUnSelected();
        }

        public void OpenServicePage()
        {
            UITool.SetToggle(serviceToggle, true, true);
        }

        /// <summary>
        /// Has the bool signature of a toggle's value-changed handler and acts only on true,
        /// rebuilding the grid each time the service page is shown.
        /// </summary>
        public void OpenServicePage(bool open)
        {
            if (!open) return;

            InitItemGridItems(Room.roomItems);
        }

        public void OpenEmployeePage()
        {
            UITool.SetToggle(employeeToggle, true, true);
        }

        public void OpenEmployeePage(bool open)
        {
            if (!open) return;

            hireAndFire.ShowRoomEmployees(Room);
        }

        /// <summary>
        /// The selection lives on RoomItem as a static, not in this panel, so it survives closing
        /// and reopening.
        /// </summary>
        private RoomItem SelectedRoomItem => RoomItem.selectedItem;

        public UIRoomItemGridItem FindGridItem(RoomItem item)
        {
            foreach (var gridItem in gridItemPool.pool)
            {
                if (item == gridItem.Item) return gridItem;
            }

            return null;
        }
        /// <summary>
        /// 查找指定类型和解锁状态的格子
        /// </summary>
        public UIRoomItemGridItem FindGridItemOfType(ItemType itemType,bool unlocked = false)
        {
            foreach (var gridItem in gridItemPool.pool)
            {
                if (gridItem.Item.ItemType == itemType && gridItem.Item.Unlocked == unlocked)
                    return gridItem;
            }
            return null;
        }

        private void OnSelectItem(RoomItem item)
        {
            // This turns the service toggle on with false as the last argument, where
            // OpenServicePage passes true.
            UITool.SetToggle(serviceToggle, true, false);
            roomItemInfo.SetItem(item);
        }

        public void SelectGridItem(RoomItem item)
        {
            // OnSelected runs only when the selection changes, so clicking the same cell again
            // only refreshes the info panel.
            if (item != SelectedRoomItem)
            {
                item.OnSelected();
            }

            OnSelectItem(item);
        }

        public void UpdateRoomItem(RoomItem item)
        {
            headInfo.UpdateInfo(Room);

            var gridItem = FindGridItem(item);
            if (gridItem != null)
            {
                gridItem.UpdateStatus();
                gridItem.Select();
            }
            else
            {
                // When the item has no cell yet, the whole grid is rebuilt from the room's items.
                InitItemGridItems(Room.roomItems);
            }
        }

        public void OnClickRoomItemLevelUp(RoomItem item)
        {
            item.LevelUp(_ =>
            {
                UpdateRoomItem(item);
                // DontRequireReceiver keeps this from logging an error when no component on this
                // GameObject handles the message.
                SendMessage("OnRoomItemLevelUp", SendMessageOptions.DontRequireReceiver);
            });
        }

        public void OnClickBuyRentedItem(RoomItem item)
        {
            item.BuyRented(_ =>
            {
                UpdateRoomItem(item);
            });
        }

        public void HireRoomEmployee()
        {
            HotelManager.instance.HireEmployeeToRoom(Room, data =>
            {
                // Both the employee page and the header are redrawn, since staffing changes the
                // serve count and the salary totals.
                hireAndFire.ShowRoomEmployees(Room);

                headInfo.UpdateInfo(Room);
            });
        }

        public void FireRoomEmployee()
        {
            HotelManager.instance.FireEmployeeFromRoom(Room, data =>
            {
                hireAndFire.ShowRoomEmployees(Room);
                headInfo.UpdateInfo(Room);
            });
        }
    }
}
