/*
 * One quest row plus the static navigation helper that jumps to a quest's target. InitItem binds a
 * QuestData and its progress, and UpdateItem shows either the ticked toggle or the info panel
 * depending on status. Tapping the row or its jump button calls JumpQuest with the quest config
 * and closes UIQuest when it returns true. JumpQuest, also used by UIMainQuest, returns false for
 * any quest that is not Idle. Otherwise it branches on quest type: it opens a room, the employee
 * page, the build or ad screen, or the quest list, or moves the camera, and reports whether it did
 * so.
 */
using System.Linq;
using Config;
using Core;
using GameCode.Data;
using SDK;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIQuestItem : MonoBehaviour
    {
        public Text title;
        public Toggle completeStatus;
        public GameObject info;
        public GameObject reward;
        public Button jump;
        public SlicedFilledImage fill;
        public TMPro.TextMeshProUGUI fillNumber;
        private QuestData Data { get; set; }

        private void Awake()
        {
            jump.onClick.AddListener(OnClickQuest);
            // The row itself and the jump button share one handler, so both act the same.
            GetComponent<Button>().onClick.AddListener(OnClickQuest);
        }

        public void InitItem(QuestData data)
        {
            // The same data is not set up again, but its progress bar is still refreshed; status is
            // refreshed separately in UpdateItem.
            if (Data == data)
            {
                (float, float) current = QuestSystem.GetProgress(data.Config);
                SetQuestProgress(current.Item1, current.Item2);
                return;
            }

            Data = data;
            title.text = Data.Config.desc;
            UITool.SetPrice(reward, Data.Config.Reward);
            (float, float) progress = QuestSystem.GetProgress(data.Config);
            SetQuestProgress(progress.Item1, progress.Item2);
        }
        private void SetQuestProgress(float value, float max)
        {
            fill.fillAmount = Mathf.Clamp01(value / max);
            fillNumber.text = value.ToString("f0") + " / " + max.ToString("f0");
        }
        public void UpdateItem()
        {
            // Any non-Idle status, both Complete and End, shows a ticked toggle. The info panel
            // shows only while the quest is Idle.
            completeStatus.gameObject.SetActive(Data.status != QuestStatus.Idle);
            completeStatus.isOn = (Data.status != QuestStatus.Idle);

            info.SetActive(Data.status == QuestStatus.Idle);
        }

        /// <summary>
        /// Returns the first id for which HotelData.Data.FindEmployee finds nothing, or -1 when
        /// every id is found or the array is empty.
        /// </summary>
        private static int FindFirstEmployeeId(int[] ids)
        {
            foreach (var id in ids)
            {
                if (HotelData.Data.FindEmployee(id) == null)
                {
                    return id;
                }
            }
            return -1;
        }
        
        private void OnClickQuest()
        {
            if (JumpQuest(Data.Config))
            {
                UIQuest.CloseUI();
            }
        }

        public static bool JumpQuest(ConfigQuest.Data data)
        {
            // Only Idle quests navigate. Complete or End quests return false with no feedback.
            if (HotelQuest.GetStatus(data.id) != QuestStatus.Idle)
                return false;
            switch (data.type)
            {
                case QuestType.Item:
                {
                    var target = data.GetTarget<ItemLevelUpQuestTarget>();
                    
                    // Rooms are scanned in order and locked ones are skipped. The first room
                    // holding a matching item that does not yet satisfy the quest is opened, and
                    // that item's grid cell is selected once the room UI is ready.
                    foreach (var room in ClassSingleton<RoomManager>.instance.Rooms)
                    {
                        // roomItem is reset for each room, so a match never carries over to the
                        // next room.
                        RoomItem roomItem = null;
                        if (!room.Unlocked)
                        {
                            continue;
                        }

                        // An id target takes precedence over a type target. If neither flag is
                        // set, no item is picked and the scan moves on to the next room.
                        if (target.RequestId)
                        {
                            foreach (var item in room.roomItems)
                            {
                                if (!target.IsIdMatched(item.Id)) continue;
                                if (QuestSystem.IsItemSatisfyQuest(item.ItemData, data))
                                {
                                    continue;
                                }
                                roomItem = item;
                                break;
                            }
                        }
                        else if(target.RequestType)
                        {
                            foreach (var item in room.roomItems)
                            {
                                if (item.ItemType != target.itemType) continue;
                                if (QuestSystem.IsItemSatisfyQuest(item.ItemData, data))
                                {
                                    continue;
                                }
                                roomItem = item;
                                break;
                            }
                        }
                        if (roomItem != null)
                        {
                            UITool.OpenUIRoomWithService(room, uiRoom =>
                            {
                                var gridItem = uiRoom.FindGridItem(roomItem);
                                if (gridItem)
                                {
                                    gridItem.Select();
                                }
                            });
                            return true;
                        }
                    }
                    // This is reached only when no unlocked room has an unsatisfied matching item.
                    UITool.ShowLocalizedToast("UIQuest", "NewRoom");
                    return false;
                }
                case QuestType.Employee:
                {
                    int employeeId = FindFirstEmployeeId(data.GetTarget<EmployeeQuestTarget>().id);
                    // -1 means every listed employee was found or the list was empty, so there is
                    // nowhere to jump.
                    if (employeeId == -1)
                        return false;
                    var e = ConfigSource<ConfigEmployee, ConfigEmployee.Data>.FindOfId(employeeId);
                    if (e != null)
                    {
                        // The room opened is the one whose id equals the employee config's scene
                        // value.
                        UITool.OpenUIRoom(ClassSingleton<RoomManager>.instance.FindOfId(e.scene), uiRoom =>
                        {
                            uiRoom.OpenEmployeePage();
                        });
                        return true;
                    }

                    return false;
                }
                case QuestType.Room:
                {
                    var target = data.GetTarget<BuildRoomQuestTarget>();
                    
                    // This returns true as soon as the build screen is requested. The build button
                    // is focused only if a matching room is found inside the callback.
                    UIHotelManage.OpenBuild(manage =>
                    {
                        // All roomTypes in target are the same type.
                        var room = HotelData.Data.GetRooms(false).FirstOrDefault(r => target.ContainRoom(r.id));
                        if (room != null)
                        {
                            manage.FocusOnBuildButton(room.RoomType);
                        }
                    });
                    
                    return true;
                }
                case QuestType.Ad:
                {
                    UIHotelManage.OpenAd(manage => { });
                    return true;
                }
                case QuestType.CompleteListQuest:
                {
                    // The list is not reopened when it is already showing, but true is still
                    // returned. A click from a row inside UIQuest therefore ends with UIQuest
                    // being closed.
                    if (!UIQuest.IsUIOpen)
                    {
                        UIQuest.OpenUI();
                    }
                    return true;
                }
                case QuestType.ClickCoin:
                {
                    // The camera free-follows the centre of the RoomSpring area.
                    Singleton<CameraController>.instance.FreeFollow(Room<RoomSpring>.Instance.AreaCenter);
                    return true;
                }
                default:
                {
                    return false;
                }
            }
        }
    }
}
