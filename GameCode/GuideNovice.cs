/*
 * Drives the first tutorial guide. Its getters return 2D positions of room-screen buttons, room
 * items and close buttons, and its methods wire a checked-in guest's own behaviour tree to the
 * guide's tree through the variables Checked, ToRoom, Guest and Eat. WaitForGuestCheckIn must come
 * before WaitForBackRoom and GotoDiningRoom, and GotoDiningRoom before SetGuestSpeaker reads
 * Guest. The start and end hooks replace the base ones: time runs at 1.5 speed during the guide
 * and is reset to 1 after it.
 */
using Config;
using Core;
using GameCode.AI;
using GameCode.UI;
using BehaviorDesigner.Runtime;
using GameCode.AI.Tasks;
using GameCode.Data;
using UnityEngine;

namespace GameCode
{
    public class GuideNovice : GuideBehaviour
    {
        /// <summary>
        /// Prefers the dining-table grid item found with false and falls back to the one found with
        /// true. The toilet getter below tries them the other way round.
        /// </summary>
        public Vector2 GetUnlockTableButtonPos
        {
            get
            {
                var ctrl = UIController<UIRoom>.Instance;
                var free = ctrl.FindGridItemOfType(ItemType.DiningTable, false);
                if (free) return free.transform.position;
                return ctrl.FindGridItemOfType(ItemType.DiningTable, true).transform.position;
            }
        }

        public Vector2 GetLevelUpButtonPos => UIController<UIRoom>.Instance.FindLevelUpButton().transform.position;

        public Vector2 GetEmployeeTabPos =>
            UIController<UIRoom>.Instance.transform.Find("Panel/Tags/Toggle Tag Employee").transform.position;

        public Vector2 GetEmployeeHirePos => UIController<UIRoom>.Instance.FindEmployeeHireButton().transform.position;

        public Vector2 GetDiningTablePos()
        {
            return RoomManager.Instance.FindOfType(RoomType.DiningRoom, 0).FindRoomItemOfType(ItemType.DiningTable).transform
                .position;
        }

        public Vector2 GetDiningCookPos()
        {
            return RoomManager.Instance.FindOfType(RoomType.DiningRoom, 0).FindRoomItemOfType(ItemType.DiningCook).transform.position;
        }

        public Vector2 GetCloseButtonPos => UIController<UIRoom>.Instance.transform.Find("Panel/Close Button").position;
        public Vector2 GetUIRoomCloseButtonPos(string rName) => UIManager.instance.FindCtrl(rName).transform.Find("Panel/Close Button").position;

        private GameObject _checkedInGuest;

        /// <summary>
        /// Remembers the guest and hooks its room-order events. The first callback sets Checked on
        /// the guide tree, and the other two end the guide.
        /// </summary>
        public void WaitForGuestCheckIn(GameObject guest)
        {
            _checkedInGuest = guest;
            var controller = guest.GetComponent<GuestController>();
            controller.SetRoomOrderBehaviorEvent(
                () => { BehaviorTree.SetVariableValue("Checked", true); },
                o =>
                {
                    EndGuide();
                },
                EndGuide);
        }

        /// <summary>
        /// Confirms the check-in and clears the guest tree's InvokeEndOfFrame action. Once that
        /// tree ends, it hides the handbag and sets ToRoom so the guide tree continues.
        /// </summary>
        public void WaitForBackRoom()
        {
            var behavior = _checkedInGuest.GetComponent<BehaviorTree>();
            var controller = _checkedInGuest.GetComponent<GuestController>();
            controller.OnCheckInSuccess();
            behavior.FindTask<InvokeEndOfFrame>().action = null;
            behavior.OnEndOnce(h =>
            {
                controller.model.ShowHandbag(false);
                BehaviorTree.SetVariableValue("ToRoom", true);
            });
        }

        public Vector2 GetLevelUpToiletButtonPos
        {
            get
            {
                var ctrl = (UIRoom)UIManager.instance.FindCtrl("UIBedroom");
                var free = ctrl.FindGridItemOfType(ItemType.Toilet, true);
                if (free) return free.transform.position;
                return ctrl.FindGridItemOfType(ItemType.Toilet, false).transform.position;
            }
        }

        public Vector2 GetToiletPos()
        {
            return RoomManager.Instance.FindOfType(RoomType.GuestRoom, 0).FindRoomItemOfType(ItemType.Toilet).transform.position;
        }

        public Vector2 GetGuestRoomLevelUpButtonPos =>
            ((UIRoom)UIManager.instance.FindCtrl("UIBedroom")).FindLevelUpButton().transform.position;

        /// <summary>
        /// Publishes the guest to the guide tree. If the out-room action to the dining room starts,
        /// OnWaitForEat waits for the guest's next tree start; otherwise the guide ends.
        /// </summary>
        public void GotoDiningRoom()
        {
            BehaviorTree.SetVariableValue("Guest", _checkedInGuest);
            var guestController = _checkedInGuest.GetComponent<GuestController>();
            if (guestController.StartOutRoomAction(RoomType.DiningRoom))
            {
                guestController.behaviour.OnBehaviorStart += OnWaitForEat;
            }
            else EndGuide();
        }

        /// <summary>
        /// Reacts only to the GoRoom tree and unsubscribes at once, so its tasks are wired a single
        /// time.
        /// </summary>
        private void OnWaitForEat(Behavior behavior)
        {
            if (behavior.ExternalBehavior.name != "GoRoom") return;
            var bt = (BehaviorTree)behavior;
            bt.OnBehaviorStart -= OnWaitForEat;
            // += keeps any action already on OnItemPoseEnd, while OnSuccess and OnFail below are
            // replaced with =.
            bt.FindTask<Invoke>("OnItemPoseEnd").action += () =>
            {
                _checkedInGuest.GetComponent<AgentAnimator>().Play(AgentAnimType.Idle);
            };
            bt.FindTask<UseRoomItem>().onFindItem += item =>
            {
                // The same 600 is written to the guest's item action time and to its dining
                // order's timeLength, so the two agree.
                var time = 600f;
                var controller = _checkedInGuest.GetComponent<GuestController>();
                controller.SetItemActionTime(time);
                var order = Room<RoomDining>.Instance.FindOrder(controller);
                if (order != null)
                {
                    order.timeLength = time;
                }
                else
                {
                    Dbg.ErrorO(this, $"OrderNotFound: {controller}");
                }
            };
            bt.FindTask<Invoke>("OnSuccess").action = () => { BehaviorTree.SetVariableValue("Eat", true); };
            bt.FindTask<Invoke>("OnFail").action = EndGuide;
        }

        /// <summary>
        /// A missing room ends the guide; otherwise the guide tree's SimpleMoveTo task targets the
        /// room's position.
        /// </summary>
        public void MoveCameraToRoom(int roomId)
        {
            var room = RoomManager.instance.FindOfId(roomId);
            if (room == null)
            {
                EndGuide();
                return;
            }

            BehaviorTree.FindTask<SimpleMoveTo>().position = (Vector2)room.transform.position;
        }

        public Vector2 GetRentPowerButtonPos()
        {
            var power = RoomManager.instance.FindOfType<RoomPower>(RoomType.PowerRoom);
            return power.BubblePos;
        }

        public void ShowUIMainFeature(bool show)
        {
            UIController<UIMain>.Instance.ShowHiddenFeatures(show);
        }

        /// <summary>
        /// Reads the Guest variable set by GotoDiningRoom and loads that guest's model1 prefab
        /// within the current session. On success it disables the copy's sprite sorting and shows
        /// it in the novice UI.
        /// </summary>
        public void SetGuestSpeaker()
        {
            var prefab = AssetHelper.GuestModel1Prefab(((SharedGameObject)BehaviorTree.GetVariable("Guest")).Value.GetComponent<GuestController>().GuestData.Config.model1);
            Session.AddToSession(AssetManager.instance.InstantiateAsync(prefab, Vector2.zero))
                .OnSuccess(o =>
                {
                    o.GetComponentInChildren<IsoSpriteSorting>().enabled = false;
                    UIController<UINovice>.Instance.SetGuest(o);
                });
        }

        private void ShowOffMainQuest()
        {
            UIController<UIMain>.Instance.ShowOffMainQuestButton();
        }

        public override void OnStartDialogue()
        {
        }

        /// <summary>
        /// Only the dialogue of config entry 11035 reveals the main quest button when it stops.
        /// </summary>
        public override void OnStopDialogue()
        {
            if (guider.configData.id == 11035)
            {
                ShowOffMainQuest();
            }
        }

        /// <summary>
        /// Runs before the tree is enabled, so the RoomId for steps 12022, 12024 and 12026 is set
        /// when the tree starts; other steps leave it unchanged.
        /// </summary>
        public override void OnBeforeBehaviorStart(GuideStep step)
        {
            if (step.stepId == 12022)
            {
                BehaviorTree.SetVariableValue("RoomId", 5001);
            }

            if (step.stepId == 12024)
            {
                BehaviorTree.SetVariableValue("RoomId", 7001);
            }

            if (step.stepId == 12026)
            {
                BehaviorTree.SetVariableValue("RoomId", 4001);
            }
        }

        /// <summary>
        /// Does not call base. TimeSystem and ActorEngine keep running, only the hotel is paused,
        /// and time speeds to 1.5.
        /// </summary>
        public override void OnBegin()
        {
            HotelManager.instance.SetActive(false);
            Time.timeScale = 1.5f;
        }

        /// <summary>
        /// Undoes OnBegin and also turns TimeSystem on. The guest check uses Unity's bool test, so
        /// a destroyed guest is skipped.
        /// </summary>
        public override void OnEnd()
        {
            Time.timeScale = 1;
            TimeSystem.instance.Active = true;
            CameraController.instance.FreeLook();
            HotelManager.instance.SetActive(true);
            if (_checkedInGuest)
            {
                _checkedInGuest.GetComponent<GuestController>().VoidNextOutRoomAction();
            }
        }
    }
}
