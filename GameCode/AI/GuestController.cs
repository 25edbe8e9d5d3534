/*
 * Drives one hotel guest's life cycle by swapping external behavior trees on the shared behaviour
 * component. Check-in, moving into the room, in-room item actions, trips to service rooms,
 * packing, check-out and leaving by car or on foot each get their own tree. Each routine follows
 * the same pattern: assign ExternalBehavior, set the "guest"/"room" variables, configure and hook
 * tasks found in that tree, then EnableBehavior. Finished trees call back into this class, which
 * picks the next step through SchedulerGuest and FireState. The private Status object carries the
 * current action, the last out-room type and the in-room action history between those steps.
 * ModelState swaps between two character models and their outfits to match the action.
 */
using System;
using System.Collections;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Config;
using Core;
using DG.Tweening;
using GameCode.AI.Tasks;
using GameCode.Data;
using GameCode.UI;
using IsoSorting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace GameCode.AI
{
    /// <summary>
    /// Each frame, OnUpdate ticks the HUD and states, runs the stuck guard and links this guest's
    /// move path behind its group mate's.
    /// </summary>
    public class GuestController : AgentController, IOrderer, IMood, IActionProcessor,
        IMovePath, IPointerClickHandler, IWaitPeople
    {
        /// <summary>
        /// Created in Awake and destroyed explicitly in OnDestroy; most feedback (emojis, progress,
        /// spring harvesting) goes through it.
        /// </summary>
        AgentStatusHUD _hud;

        /// <summary>
        /// The Normal state found in Awake; every ...Enter handler reads the action token from it,
        /// so FireState must have stored one first.
        /// </summary>
        SimpleState _state;
        Status _status;

        /// <summary>
        /// Resolves the group from HotelManager by id on demand through the given factory, keyed by
        /// GuestData.groupId.
        /// </summary>
        readonly LazyDataDefault<GuestGroup> _group = new(
            gId => HotelManager.instance.FindGroup(gId)
        );

        public GuestData GuestData { get; set; }

        /// <summary>
        /// Needs GuestData to be assigned before first use, since the lookup key comes from it.
        /// </summary>
        public GuestGroup Group => _group.Get(GuestData.groupId);

        public int Index => Group.GuestIndex(this);

        public bool CheckedIn => Group.data.CheckedIn;

        public bool IsLeaving
        {
            get => _status.isLeaving;
            set => _status.isLeaving = value;
        }

        public bool IsSleeping => _status.action == ActionType.Sleep;


        [SerializeField] public ModelState model;

        /// <summary>
        /// Click cooldown of 0.5: a second click inside that window is ignored.
        /// </summary>
        TimeCd _collectCoinCd = new(0.5f);

        /// <summary>
        /// Measures how long the behavior tree has been not running; 600 of accumulated deltaTime
        /// is enough to force PackAndLeave.
        /// </summary>
        private DeltaTimeCd _stuckTime = new DeltaTimeCd(600f);

        public MoveTowards MovePath { get; set; }

        public override string ToString()
        {
            // Unity's overloaded null check makes a destroyed guest report a fixed label instead
            // of touching the dead object's name.
            return this != null ? name : "DestroyedGuest";
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks inside the cooldown, or while an emoji is already showing, return before
            // StartCd, so they don't extend the cooldown.
            if (_collectCoinCd.IsInCd())
            {
                return;
            }

            if (_hud.IsEmoji)
            {
                return;
            }

            // Exactly one reaction per accepted click: a sleeping guest shows an emoji, a
            // checked-in guest pays a coin, anyone else only pops a small icon.
            if (IsSleeping)
            {
                PopEmoji("Sleep");
            }
            else if (CheckedIn)
            {
                var coin = HotelData.Data.CollectCoin();
                HotelManager.instance.AddMoneyWithPop(coin, gameObject);
                _hud.PopRandomSmall();
            }
            else
            {
                _hud.PopRandomSmall();
            }

            _collectCoinCd.StartCd();
        }

        public void PopEmoji(string path, float speed = 1)
        {
            _hud.PopSmallEmoji(path, speed);
        }

        /// <summary>
        /// Status is created here, so no state or behavior event may run before base.Awake and this
        /// method finish.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _state = FindState((int)AgentStateEnum.Normal);
            _status = new Status();
            // These names let trees raise events that call back into the guest's leave and
            // next-action routines.
            behaviour.RegisterEvent("LeaveHotel", LeaveHotel);
            behaviour.RegisterEvent("NextOutRoomAction", VoidNextOutRoomAction);
            behaviour.RegisterEvent("PackAndLeave", PackAndLeave);
            _hud = AgentStatusHUD.Create(transform);
        }

        protected override void RegisterStates()
        {
            // Adds one state per ActionType value returned by the registration helper; FireState
            // later addresses them by the enum's int value.
            foreach (var type in Core.StateExtension.RegisterEnums<ActionType>(this))
            {
                AddState(type, 1);
            }
        }

        public async Task OnPostCreate()
        {
            await Task.Delay(1);
        }

        void OnEnable()
        {
            ActorEngine.instance.AddController(this, true);
        }

        void OnDisable()
        {
            // While the game quits, the engine may already be gone, so unregistering is skipped.
            if (!Game.IsQuitting)
            {
                ActorEngine.instance.RemoveController(this);
            }
        }

        public void Destroy()
        {
            gameObject.DestroyInstance();
        }

        /// <summary>
        /// Stops the tree before the models are released, so no task keeps driving animators that
        /// no longer exist.
        /// </summary>
        void OnDestroy()
        {
            DisableBehaviour();
            model.Release();
            Destroy(_hud.gameObject);
        }

        protected override void OnUpdate(float deltaTime)
        {
            _hud.OnUpdate(deltaTime);
            UpdateStates(deltaTime);
            PreventStuck(deltaTime);
            KeepDistance();
        }

        void KeepDistance()
        {
            // Only fills a missing front link, so a path already following someone is left alone;
            // a guest with no front mate keeps leading.
            if (MovePath != null && !MovePath.HasFront())
            {
                var mate = Group.FrontMate(this);
                if (mate != null)
                {
                    MovePath.SetFrontPath(mate.MovePath);
                }
            }
        }

        void PreventStuck(float deltaTime)
        {
            // The stuck timer only advances while no tree runs; any running frame resets it, so
            // only an unbroken idle stretch of 600 triggers leaving.
            if (behaviour.ExecutionStatus != TaskStatus.Running)
            {
                if (_stuckTime.Update(deltaTime))
                {
                    PackAndLeave();
                }

                return;
            }

            _stuckTime.Reset();
        }

        public void AssembleModels(GameObject m1, GameObject m2)
        {
            // Both model instances must already exist; Init reparents them under the animator root
            // and hides the handbag.
            model.Init(gameObject, m1, m2);
            model.NormalState();
        }

        public bool InSameGroup(IWaitPeople other)
        {
            return Group.InGroup(other);
        }

        public bool HasMateNotLeaving()
        {
            return Group.HasMateNotLeaving(this);
        }

        public void IdleStand()
        {
            // Pauses the running tree rather than stopping it.
            DisableBehaviour(true);
        }

        public void PackAndLeave()
        {
            // A group that never checked in has nothing to pack, so it goes straight to leaving.
            if (!Group.IsCheckedIn)
            {
                LeaveHotel();
                return;
            }

            DisableBehaviour();
            // Tasks are looked up only after the tree is swapped, because FindTask searches the
            // currently assigned ExternalBehavior.
            behaviour.ExternalBehavior = AssetManager.instance.GetFromTypeGroup<ExternalBehaviorTree>("PackAndLeave");
            behaviour.SetVariableValue("guest", gameObject);
            behaviour.SetVariableValue("room", Group.Room);
            behaviour.FindTask<MoveTowards>().endPos = Group.Room.CenterPos;
            // Registered with +=, so the callback fires when the tree's OnPackDone task runs,
            // after the walk to the room center.
            behaviour.FindTask<Invoke>("OnPackDone").action += () =>
            {
                // 变更主动作为取行李
                model.ShowHandbag(true);

                // Check-in status is checked again because it can change while the guest is
                // walking and packing.
                if (!Group.IsCheckedIn)
                {
                    LeaveHotel();
                    return;
                }

                var lobby = RoomManager.instance.FindOfType(RoomType.HallRoom);
                // Queues at the lobby with the group flag set; the shortest place search is used
                // only when the lobby has several entry places. Success leaves normally; fail,
                // close and wait-fail all check the group out without the desk.
                GotoRoomThenWaitOrder(lobby, LeaveHotel, _ => LeaveWithoutChecking(), LeaveWithoutChecking
                    , LeaveWithoutChecking, true, lobby.HasMultiPlace(RoomPlaceType.Enter));
                // Set after GotoRoomThenWaitOrder has loaded the queue tree, so this order task
                // belongs to that tree.
                behaviour.FindTask<MakeRoomOrder>().orderType = OrderType.CheckOut;
            };
            behaviour.EnableBehavior();
        }

        void LeaveWithoutChecking()
        {
            // Checks the whole group out directly, so the room is released even when the desk
            // order never completed.
            HotelManager.instance.CheckOut(Group);
            LeaveHotel();
        }

        // 优先判断是否该退房, 否则,根据顺序尝试,执行下一个行动
        public bool StartOutRoomActionFromBeginning()
        {
            // Resetting lastRoom to None makes the scheduler start its out-room sequence from the
            // first entry.
            _status.lastRoom = RoomType.None;
            return NextOutRoomAction();
        }

        public void VoidNextOutRoomAction()
        {
            NextOutRoomAction();
        }

        bool NextOutRoomAction()
        {
            // If any mate is already leaving, this guest packs too; the method then returns true
            // because a new activity has started.
            if (Group.HasMateLeaving(this))
            {
                PackAndLeave();
                return true;
            }

            return NextOutRoomAction(_status.lastRoom);
        }

        /// <summary>
        /// Returns true only when a new out-room activity was fired. The fallback to an in-room
        /// action also returns false.
        /// </summary>
        public bool NextOutRoomAction(RoomType roomType)
        {
            // During sleep hours every out-room step turns into going back to the guest room.
            if (TimeSystem.instance.InSleepTime())
            {
                return GoBackRoomAction();
            }

            // Passes the last visited room type, so repeated calls walk through the scheduler's
            // sequence. For example, after a DiningRoom visit, lastRoom is DiningRoom and the next
            // request starts from there.
            var action = SchedulerGuest.instance.NextOutRoomAction((int)roomType);
            if (action == null)
            {
                StartInRoomAction();
                Dbg.ErrorO(this, $"没有下一个行动: {roomType}");
                return false;
            }

            return StartOutRoomAction(action);
        }

        bool GoBackRoomAction()
        {
            return StartOutRoomAction(RoomType.GuestRoom);
        }

        public bool StartOutRoomAction(RoomType roomType)
        {
            var action = SchedulerGuest.instance.FindOutRoom(roomType);
            if (action == null)
            {
                StartInRoomAction();
                Dbg.ErrorO(this, $"OutRoomMissing: {roomType}");
                return false;
            }

            return StartOutRoomAction(action);
        }

        public bool StartOutRoomAction(GuestOutRoom action)
        {
            // Without a room of that type, this returns false without a fallback, so the caller
            // has to decide what happens next.
            var room = RoomManager.instance.FindNearestOfType(action.roomType);
            if (room == null)
            {
                return false;
            }

            // Recorded before firing, so the next NextOutRoomAction call continues after this room
            // type.
            _status.lastRoom = action.roomType;
            // The room type maps to an ActionType state; restart re-enters it even when the same
            // state is already active. The token carries the action and the chosen room to the
            // ...Enter handler.
            FireState((int)action.roomType.ToActionType(), new StateParams
            {
                restart = true,
                token = new OutRoomActionStateToken
                {
                    action = action,
                    room = room
                }
            });
            return true;
        }

        void StartInRoomAction()
        {
            // Packing wins over any in-room activity once the stay is over or the group is no
            // longer checked in.
            if (!Group.IsCheckedIn || Group.TimeToCheckOut())
            {
                PackAndLeave();
                return;
            }

            // Assumes the group's room is a RoomGuest; the cast throws for any other room type.
            var room = (RoomGuest)Group.Room;
            var action = FindGuestRoomAction(room);
            if (action == null)
            {
                PackAndLeave();
                return;
            }

            StartInRoomAction(room, action);
        }

        void StartInRoomAction(Room room, GuestInRoomAction action)
        {
            // Recorded in Status with the current total time, so inRoomActs can later tell when
            // in-room time is used up.
            _status.StartInRoomAction(action.actionId);
            FireState((int)action.actionId, new StateParams
            {
                restart = true,
                token = new InRoomActionStateToken
                {
                    room = room,
                    action = action
                }
            });
        }

        void DisableBehaviour(bool pause = false)
        {
            // Only a running tree is disabled, so calling this on an idle guest does nothing.
            if (behaviour.ExecutionStatus == TaskStatus.Running)
            {
                behaviour.DisableBehavior(pause);
            }
        }

        /// <summary>
        /// Decides the next step after an in-room action. At night it starts the sleep action, or
        /// does nothing if there is none. By day, once in-room time is over, it tries an out-room
        /// trip and clears the history only if one started; otherwise it picks another in-room
        /// action.
        /// </summary>
        public void WhatToDoNextInRoom()
        {
            if (TimeSystem.instance.InSleepTime())
            {
                var act = SchedulerGuest.instance.FindSleepAction();
                if (act == null)
                {
                    return;
                }

                StartInRoomAction(Group.Room, act);
            }
            else
            {
                if (_status.inRoomActs.IsTimeOver())
                {
                    if (StartOutRoomActionFromBeginning())
                    {
                        _status.inRoomActs.Clear();
                        return;
                    }
                }

                StartInRoomAction();
            }
        }

        void OnGuestRoomActionEnd(ActionType actionType)
        {
            // The current action is cleared before choosing the next one, so IsSleeping is false
            // while that choice runs.
            _status.ClearAction();
            WhatToDoNextInRoom();
            _status.StopInRoomAction(actionType);
        }

        GuestInRoomAction FindGuestRoomAction(RoomGuest room)
        {
            if (TimeSystem.instance.InSleepTime())
            {
                return SchedulerGuest.instance.FindSleepAction();
            }

            // By day, the pick is random among the actions offered by the room's items, with the
            // guest's in-room history passed along.
            var daylightActs = room.FindDaylightItemActs();
            var action = SchedulerGuest.instance.FindGuestRoomActionRandom(daylightActs, _status.inRoomActs);
            return action;
        }

        public void StartWalk2CheckIn()
        {
            model.ShowHandbag(true);
            var lobby = RoomManager.instance.FindOfType(RoomType.HallRoom);
            // Check-in queue in the lobby as a group. A failed order leaves with a sad pop;
            // closing or a failed wait leaves quietly.
            GotoRoomThenWaitOrder(lobby, OnCheckInSuccess, _ =>
            {
                LeaveHotel();
                _hud.PopBigAngry("Sad");
            }, LeaveHotel, LeaveHotel, true);
            // Must follow GotoRoomThenWaitOrder, which swaps in the tree holding this
            // MakeRoomOrder task.
            behaviour.FindTask<MakeRoomOrder>().orderType = OrderType.CheckIn;
        }

        void WalkToNewRoom()
        {
            behaviour.ExternalBehavior = AssetManager.instance.GetFromTypeGroup<ExternalBehaviorTree>("GoGuestRoom");
            var room = Group.Room;
            behaviour.SetVariableValue("guest", gameObject);
            behaviour.SetVariableValue("room", room);
            behaviour.FindTask<MoveTowards>().endPos = room.CenterPos;
            // The end-of-frame task hands control to OnGetInNewRoom once the guest reaches the
            // room center.
            behaviour.FindTask<InvokeEndOfFrame>().action = OnGetInNewRoom;
            behaviour.EnableBehavior();
        }

        public void SetMood(int value)
        {
            GuestData.SetMood(value);
        }

        public void StartProgress(float time)
        {
            // Zero or negative durations show no progress bar.
            if (time <= 0)
            {
                return;
            }

            _hud.StartAction(time, gameObject);
        }

        public void StopProgress()
        {
            _hud.StopProgress(gameObject);
        }

        public void OnOrderStart(Order serve)
        {
            StartProgress(serve.timeLength);
        }

        public void OnOrderEnd(Order order)
        {
            // A successful order sets mood to 0; rejected or canceled orders set -50; any other
            // status leaves mood unchanged.
            if (order.status == OrderStatus.Success)
            {
                SetMood(0);
            }
            else if (order.status is OrderStatus.Rejected or OrderStatus.Canceled)
            {
                SetMood(-50);
            }
        }

        public void OnOrderCancel(Order serve)
        {
            StopProgress();
        }

        public void OnSpawnOldGuest()
        {
            // A returning guest with negative mood packs and leaves instead of going to the room.
            if (GuestData.mood < 0)
            {
                PackAndLeave();
            }
            else
            {
                WalkToNewRoom();
            }
        }

        public void OnCheckInSuccess()
        {
            WalkToNewRoom();
            _status.isLeaving = false;
        }

        public void LeaveHotel()
        {
            DisableBehaviour();
            _hud.StopAngry();
            // Driving is tried first; if setting up the car route throws, the error is logged and
            // the guest walks away instead.
            if (GuestData.Group.HasCar)
            {
                try
                {
                    DriveLeave();
                }
                catch (Exception e)
                {
                    Utility.Error(e, null);
                    WalkLeave();
                }
            }
            else
            {
                WalkLeave();
            }
        }

        void DriveLeave()
        {
            behaviour.ExternalBehavior = AssetManager.instance.GetFromTypeGroup<ExternalBehaviorTree>("HotelToCar");
            behaviour.SetVariableValue("guest", gameObject);
            // The group is looked up fresh by id. The guest's index in it picks the car seat whose
            // slot position becomes the walk target.
            var group = HotelManager.instance.FindGroup(GuestData.Group.id);
            var index = group.GuestIndex(this);
            var car = group.car;
            behaviour.SetVariableValue("car", car.gameObject);
            var place = car.FindPlace(index);
            behaviour.FindTask<MoveTowards>().endPos = (Vector2)place.slot.position;
            behaviour.EnableBehavior();
        }

        void WalkLeave()
        {
            behaviour.ExternalBehavior = AssetManager.instance.GetFromTypeGroup<ExternalBehaviorTree>("WalkLeave");
            behaviour.SetVariableValue("guest", gameObject);
            // Walks to a random position among the spawn points that MapHelper returns.
            var entry = MapHelper.instance.RandomWalkSpawnPoint();
            behaviour.FindTask<MoveTowards>().endPos = (Vector2)entry.Random().position;

            behaviour.EnableBehavior();
        }

        void OnGetInNewRoom()
        {
            // Arriving in the room ends the carrying pose. A negative mood set on the way still
            // sends the guest back out.
            model.ShowHandbag(false);

            if (GuestData.mood < 0)
            {
                PackAndLeave();
                return;
            }

            StartInRoomAction();
        }

        /// <summary>
        /// Loads the shared queue-and-order tree for any room. group and shortest tune the queue
        /// and place search; the callbacks map the tree's outcome tasks to guest logic.
        /// </summary>
        void GotoRoomThenWaitOrder(Room room,
            Action onSuccess, Action<object> onFail, Action onClose, Action onWaitFail = null,
            bool group = false, bool shortest = false)
        {
            behaviour.ExternalBehavior = AssetManager.instance.GetFromTypeGroup<ExternalBehaviorTree>("QueueAndOrder");
            behaviour.SetVariableValue("room", room);
            behaviour.SetVariableValue("guest", gameObject);
            ((SharedBool)behaviour.GetVariable("group")).Value = group;
            // Wait time comes from game config, so every queue times out after the same configured
            // limit.
            behaviour.FindTask<WaitOrder>().maxWaitTime = ConfigGame.Config.guestWaitTime;
            if (shortest)
            {
                behaviour.FindTask<FindRoomPlace>().shortest = true;
            }

            SetRoomOrderBehaviorEvent(onSuccess, onFail, onClose, onWaitFail);
            // However the tree ends, the guest is removed from the room's wait line once, so it
            // never stays queued after leaving.
            behaviour.OnEndOnce(_ => { room.WaitLines.Dequeue(this); });
            behaviour.EnableBehavior();
        }

        public void SetRoomOrderBehaviorEvent(
            Action onSuccess, Action<object> onFail, Action onClose, Action onWaitFail = null)
        {
            behaviour.FindTask<InvokeEndOfFrame>("OnRoomClose").action = onClose;
            behaviour.FindTask<InvokeEndOfFrame>("OnOrderSuccess").action = onSuccess;
            behaviour.FindTask<Invoke1>("OnOrderFail").action = onFail;
            // Without a separate wait-fail handler, a failed wait is treated like the room
            // closing.
            behaviour.FindTask<Invoke>("OnWaitFail").action = onWaitFail ?? onClose;
        }

        void InitItemActionPose(AgentAnimType anim, float? time = null, Action onEnd = null)
        {
            // Sets the animation for the Posing task. Time is written only when given, otherwise
            // the tree keeps its own ActionTime.
            behaviour.FindTask<AnimatorPlay>("Posing").animType = anim;
            if (time != null)
            {
                SetItemActionTime((float)time);
            }

            // By default, the end of the pose releases the seat through the FindItem task; callers
            // can pass another end action.
            onEnd ??= OnItemActionPoseEnd;
            behaviour.FindTask<Invoke>("OnItemPoseEnd").action += onEnd;
        }

        // 可以在外面设置动作时间
        public void SetItemActionTime(float time)
        {
            // The value is wrapped in a SharedFloat because the tree's ActionTime variable is
            // shared.
            var sharedFloat = new SharedFloat { Value = time };
            behaviour.SetVariableValue("ActionTime", sharedFloat);
        }

        void OnItemActionPoseEnd()
        {
            OnItemActionPoseEnd("FindItem");
        }

        void OnItemActionPoseEnd(string taskName)
        {
            // Looks up the named FindTableSeat task and tells it the pose has ended. If the
            // current tree lacks it, only an error is logged.
            var task = behaviour.FindTask<FindTableSeat>(taskName);
            if (task == null)
            {
                Dbg.ErrorO(this, $"OnItemActionPoseEnd: table not found");
                return;
            }

            task.OnPoseEnd(gameObject);
        }

        void InitItemSubAction(AgentAnimType anim, float? time = null)
        {
            // Besides the pose, hooks the progress task's start and completion to the used item.
            InitItemActionPose(anim, time, null);
            var act = behaviour.FindTask<ActionProgress>();
            act.onStart += OnItemActionStart;
            act.onComplete += OnItemActionEnd;
        }

        public void OnUseRoomItem(RoomItem item)
        {
            Group.Room.LeaveItem(gameObject);
        }

        void OnItemActionStart()
        {
            // Reads the item the tree stored in its "Item" variable; if none was found yet, the
            // start is only logged.
            var rit = (SharedRoomItem)behaviour.GetVariable("Item");
            if (rit == null || rit.Value == null)
            {
                Dbg.ErrorO(this, "道具动作开始,道具丢失:" + behaviour.BehaviorName);
                return;
            }

            rit.Value.OnItemUseActionStart(gameObject);
        }

        void OnItemActionEnd()
        {
            var rit = (SharedRoomItem)behaviour.GetVariable("Item");
            if (rit == null || rit.Value == null)
            {
                Dbg.ErrorO(this, "使用道具结束,道具丢失:" + behaviour.BehaviorName);
                return;
            }

            rit.Value.OnItemUseActionEnd(gameObject);
        }

        void GetAngryThenLeave(RoomType type)
        {
            _hud.PopDoubleAngry(type);
            // -100 is the strongest mood penalty here; combined with PackAndLeave, the guest
            // leaves this room type angry.
            SetMood(-100);
            PackAndLeave();
        }

        void OnMakeRoomOrderFailed(Order o, Room r)
        {
            // Only a timed-out order makes the guest angry; any other cancel reason just moves on
            // to the next out-room step.
            if (o.cancelReason == OrderCancelType.Timeout)
            {
                GetAngryThenLeave(r.RoomType);
            }
            else
            {
                VoidNextOutRoomAction();
            }
        }

        void OnRoomWaitFailed(Room room)
        {
            VoidNextOutRoomAction();
        }

        void OnRoomEnter(RoomType roomType)
        {
            // The nearest room is looked up again on entry; if it vanished since the action was
            // fired, the guest moves on.
            var room = RoomManager.instance.FindNearestOfType(roomType);
            if (room == null)
            {
                NextOutRoomAction();
                return;
            }

            // The token comes from StartOutRoomAction's FireState. Once the order succeeds,
            // service time comes from the room.
            var tok = (OutRoomActionStateToken)_state.GetToken();
            behaviour.ExternalBehavior = (ExternalBehaviorTree)tok.action.GetBehaviour();
            GotoRoomThenWaitOrder(room, () => { OnOutRoomActionStart(room, room.GetRoomServiceTime()); },
                o => OnMakeRoomOrderFailed((Order)o, room), VoidNextOutRoomAction,
                () => OnRoomWaitFailed(room), false, room.HasMultiPlace(RoomPlaceType.Enter));
            behaviour.EnableBehavior();
        }

        void OnSpringEnter()
        {
            var spring = (RoomSpring)RoomManager.instance.FindNearestOfType(RoomType.SpringRoom);
            if (spring == null)
            {
                NextOutRoomAction();
                return;
            }

            var springTime = spring.Config.time;
            // A spring with no positive duration is skipped, so a zero-length soak never starts.
            if (springTime <= 0)
            {
                NextOutRoomAction();
                return;
            }

            var tok = (OutRoomActionStateToken)_state.GetToken();
            behaviour.ExternalBehavior = (ExternalBehaviorTree)tok.action.GetBehaviour();
            GotoRoomThenWaitOrder(spring, () => { OnSpringBehaviourStart(spring, (float)springTime); },
                o => OnMakeRoomOrderFailed((Order)o, spring), VoidNextOutRoomAction,
                () => OnRoomWaitFailed(spring), false, spring.HasMultiPlace(RoomPlaceType.Enter));
            behaviour.EnableBehavior();
        }

        void OnMassageEnter()
        {
            OnRoomEnter(RoomType.MassageRoom);
        }

        void OnEatEnter()
        {
            OnRoomEnter(RoomType.DiningRoom);
        }

        void OnDrinkEnter()
        {
            OnRoomEnter(RoomType.BarRoom);
        }

        void OnVisitEnter()
        {
            OnRoomEnter(RoomType.MuseumRoom);
        }

        void OnPlayEnter()
        {
            OnRoomEnter(RoomType.EntertainingRoom);
        }

        void CallServerAction(Room room)
        {
            // Hooks the progress task of the tree loaded just before: its start calls for a server
            // and starts the item action, its completion ends the item action.
            var act = behaviour.FindTask<ActionProgress>();
            act.onStart += () =>
            {
                room.CallingServer(this);
                OnItemActionStart();
            };
            act.onComplete += OnItemActionEnd;
        }

        void OnOutRoomActionStart(Room room, float time)
        {
            // The service tree's success continues the out-room sequence; its failure makes the
            // guest angry and leave.
            behaviour.ExternalBehavior = AssetManager.instance.GetFromTypeGroup<ExternalBehaviorTree>("GoRoom");
            behaviour.SetVariableValue("guest", gameObject);
            behaviour.SetVariableValue("room", room);
            behaviour.FindTask<Invoke>("OnSuccess").action = VoidNextOutRoomAction;
            behaviour.FindTask<Invoke>("OnFail").action = () => GetAngryThenLeave(room.RoomType);

            var useItem = behaviour.FindTask<UseRoomItem>();
            useItem.SetItemTypes(room.GetUsableItemTypes());
            // The pose starts only when an item is found, using the room's animation for that item
            // type and the given service time.
            useItem.onFindItem = item =>
            {
                InitItemActionPose(room.ParseAnimType(item.ItemType), time);
            };

            behaviour.EnableBehavior();
            // Runs after EnableBehavior, so the progress task it hooks comes from the GoRoom tree
            // just enabled.
            CallServerAction(room);
        }

        public void LoopSpring()
        {
            // float.MaxValue as the pose time keeps the soak from ending on a timer; money is
            // still paid over the spring's configured time.
            var spring = Room<RoomSpring>.Instance;
            behaviour.ExternalBehavior = AssetManager.instance.GetFromTypeGroup<ExternalBehaviorTree>("LoopSpring");
            behaviour.SetVariableValue("guest", gameObject);
            behaviour.SetVariableValue("room", spring);
            behaviour.EnableBehavior();
            model.WaterState();
            // When the pose ends, the model plays the spring exit, returns to normal through a
            // coroutine and then releases the seat.
            InitItemActionPose(AgentAnimType.Spring, float.MaxValue, () =>
            {
                model.ResetSpringState();
                StartCoroutine(model.NormalStateNextFrame());
                OnItemActionPoseEnd();
            });
            StartHarvester(spring.GetRoomServiceMoneyGain(), spring.Config.time);
        }

        // time: spring time
        void OnSpringBehaviourStart(Room spring, float time)
        {
            behaviour.ExternalBehavior = AssetManager.instance.GetFromTypeGroup<ExternalBehaviorTree>("GotoSpring");
            behaviour.SetVariableValue("guest", gameObject);
            behaviour.SetVariableValue("room", spring);
            behaviour.EnableBehavior();
            model.WaterState();
            // Same exit sequence as LoopSpring, but limited to the spring time read in
            // OnSpringEnter.
            InitItemActionPose(AgentAnimType.Spring, time, () =>
            {
                model.ResetSpringState();
                StartCoroutine(model.NormalStateNextFrame());
                OnItemActionPoseEnd();
            });
            StartHarvester(spring.GetRoomServiceMoneyGain(), time);
        }

        void StartHarvester(float totalGain, float time)
        {
            // Clears the harvester before adding handlers, so gains from an earlier soak are not
            // carried over.
            var harvester = _hud.Harvester;
            harvester.Clear();
            harvester.OnHarvest += h =>
            {
                MsgHelper.Send(Msg.SpringHarvest, data =>
                {
                    HotelManager.instance.AddMoneyWithPop(h.LastHarvestGains, gameObject);
                });
            };
            var act = behaviour.FindTask<ActionProgress>();
            // Turns off the progress task's processor use, so the harvester paces this action.
            act.useProcessor = false;
            act.onStart += () =>
            {
                // The harvester is set up when progress starts, splitting totalGain over time
                // across the configured number of rounds.
                var harvestCount = ConfigGame.Config.springRounds;
                harvester.Init(totalGain, time, harvestCount);
            };
            act.onComplete += () =>
            {
                // On completion the harvester's total gains are paid through the same message,
                // then it stops.
                MsgHelper.Send(Msg.SpringHarvest, data =>
                {
                    HotelManager.instance.AddMoneyWithPop(harvester.TotalGains, gameObject);
                });
                harvester.Stop();
            };
        }

        void OnBackRoomEnter()
        {
            // The token is read before the room check; with no guest room, the error is logged and
            // the guest leaves.
            var tok = (OutRoomActionStateToken)_state.GetToken();
            var room = Group.Room;
            if (room == null)
            {
                Dbg.ErrorO(this, "没有客房");
                LeaveHotel();
                return;
            }

            behaviour.ExternalBehavior = (ExternalBehaviorTree)tok.action.GetBehaviour();
            behaviour.SetVariableValue("guest", gameObject);
            behaviour.SetVariableValue("room", room);
            behaviour.FindTask<MoveTowards>().endPos = room.CenterPos;
            // Added with +=, so reaching the room center starts an in-room action.
            behaviour.FindTask<InvokeEndOfFrame>().action += StartInRoomAction;
            behaviour.EnableBehavior();
        }

        void OnSleepEnter()
        {
            var ira = (InRoomActionStateToken)_state.GetToken();
            behaviour.ExternalBehavior = ira.action.behavior;
            behaviour.SetVariableValue("guest", gameObject);
            behaviour.SetVariableValue("room", ira.room);
            // When sleep ends, the next action is chosen first, then the hotel's sleep count is
            // refreshed; it is refreshed on entry too.
            behaviour.FindTask<Invoke>("OnSleepEnd").action = () =>
            {
                OnGuestRoomActionEnd(ira.action.actionId);
                HotelManager.instance.UpdateGuestSleep();
            };
            behaviour.FindTask<UseRoomItem>().SetItemTypes(ItemType.Bed);
            // The model returns to normal however the sleep tree ends, even when it is stopped
            // early.
            behaviour.OnEndOnce(_ => { model.NormalState(); });
            behaviour.EnableBehavior();
            model.SleepState();
            InitItemSubAction(AgentAnimType.Sleep);
            HotelManager.instance.UpdateGuestSleep();
        }

        void OnSleepExit()
        {
        }

        /// <summary>
        /// Shared by the TV, toilet, shower and wash actions: the tree's item search is limited to
        /// one item type, and the action's configured length becomes the pose time.
        /// </summary>
        void SetGuestRoomItemAction(ItemType itemType, AgentAnimType anim)
        {
            var token = (InRoomActionStateToken)_state.GetToken();
            behaviour.ExternalBehavior = token.action.behavior;
            behaviour.SetVariableValue("guest", gameObject);
            behaviour.SetVariableValue("room", token.room);
            behaviour.FindTask<UseRoomItem>().SetItemTypes(itemType);
            // The end hook runs once, whichever way the tree ends, and hands control back to
            // WhatToDoNextInRoom.
            behaviour.OnEndOnce(_ => { OnGuestRoomActionEnd(token.action.actionId); });
            behaviour.EnableBehavior();
            InitItemSubAction(anim, token.action.Config.timeLength);
        }

        void OnWatchTvEnter()
        {
            SetGuestRoomItemAction(ItemType.Tv, AgentAnimType.Idle);
        }

        void OnShitEnter()
        {
            SetGuestRoomItemAction(ItemType.Toilet, AgentAnimType.Shit);
        }

        void OnShowerEnter()
        {
            // The water outfit is set before the tree starts; OnShowerExit switches back to the
            // normal model.
            model.WaterState();
            SetGuestRoomItemAction(ItemType.Bathtub, AgentAnimType.Shower);
        }

        void OnShowerExit()
        {
            model.NormalState();
        }

        void OnWashEnter()
        {
            SetGuestRoomItemAction(ItemType.Basin, AgentAnimType.Wash);
        }

        void OnIdleEnter()
        {
            var token = (InRoomActionStateToken)_state.GetToken();
            behaviour.ExternalBehavior = token.action.behavior;
            // This tree uses an "actor" variable rather than "guest", and walks to the room center
            // before its OnActionEnd task ends the action.
            behaviour.SetVariableValue("actor", gameObject);
            behaviour.FindTask<MoveTowards>().endPos = token.room.CenterPos;
            behaviour.FindTask<Invoke>("OnActionEnd").action = () => { OnGuestRoomActionEnd(token.action.actionId); };
            behaviour.EnableBehavior();
        }

        [System.Serializable]
        public class ModelState
        {
            Animator _type1;

            Animator _type2;

            [SerializeField] Transform handbag;

            GameObject _waterCloth;
            GameObject _sleepCloth;

            AgentAnimator3D _animator;

            /// <summary>
            /// m1 becomes the normal model carrying the handbag; m2 holds two named outfit children
            /// used by the water and sleep states. Both are placed at the animator's act root.
            /// </summary>
            public void Init(GameObject root, GameObject m1, GameObject m2)
            {
                _animator = root.GetComponent<AgentAnimator3D>();
                _type1 = m1.GetComponent<Animator>();
                _type2 = m2.GetComponent<Animator>();

                _type1.transform.SetParent(_animator.actRoot, false);
                _type1.transform.localPosition = Vector3.zero;

                _type2.transform.SetParent(_animator.actRoot, false);
                _type2.transform.localPosition = Vector3.zero;
                _waterCloth = _type2.transform.Find("泡汤状态裸体").gameObject;
                _sleepCloth = _type2.transform.Find("睡衣状态").gameObject;
                handbag.SetParent(_type1.transform.Find("Bip001/Bip001 Prop1"), false);

                // The handbag's renderers are added to the sorter of the first model so they sort
                // with it.
                _type1.GetComponentInChildren<IsoSpriteSorting>().AddRenderer(handbag.GetComponentsInChildren<Renderer>());
                ShowHandbag(false);
            }

            private void SetState(bool isType1)
            {
                // Exactly one model is active at a time, and the animator component drives
                // whichever is shown.
                _type1.gameObject.SetActive(isType1);
                _type2.gameObject.SetActive(!isType1);
                _animator.SetActAnimator(isType1 ? _type1 : _type2);
            }

            void WaterOrSleep(bool water)
            {
                // The two outfits on the second model are mutually exclusive.
                _waterCloth.SetActive(water);
                _sleepCloth.SetActive(!water);
            }

            public void WaterState()
            {
                SetState(false);
                WaterOrSleep(true);
            }

            public void SleepState()
            {
                SetState(false);
                WaterOrSleep(false);
            }

            public void NormalState()
            {
                SetState(true);
            }

            public IEnumerator NormalStateNextFrame()
            {
                // Waits one second before restoring the normal model.
                yield return new WaitForSeconds(1);
                NormalState();
            }

            public void ResetSpringState()
            {
                _type2.Play("UnSpring", 0, 0);
            }

            public void ShowHandbag(bool show)
            {
                handbag.gameObject.SetActive(show);
            }


            public void Release()
            {
                // Unity's bool check skips models never assigned or already destroyed before
                // releasing the Addressables instances.
                if (_type1)
                {
                    Addressables.ReleaseInstance(_type1.gameObject);
                }

                if (_type2)
                {
                    Addressables.ReleaseInstance(_type2.gameObject);
                }
            }
        }

        class InRoomActionStateToken
        {
            public Room room;
            public GuestInRoomAction action;
        }

        class OutRoomActionStateToken
        {
            public Room room;
            public GuestOutRoom action;
        }

        class Status
        {
            public ActionType action;
            public bool isLeaving;
            /// <summary>
            /// History of in-room actions with start times. WhatToDoNextInRoom asks it whether
            /// in-room time is over and clears it after an out-room trip starts.
            /// </summary>
            public readonly MyActions inRoomActs;
            /// <summary>
            /// Last out-room type fired; None restarts the scheduler's sequence.
            /// </summary>
            public RoomType lastRoom;

            public Status()
            {
                inRoomActs = new MyActions();
            }

            public void StartInRoomAction(ActionType at)
            {
                action = at;
                inRoomActs.StartAction(at, TimeSystem.totalTime);
            }

            public void ClearAction()
            {
                action = ActionType.None;
            }

            public void StopInRoomAction(ActionType at)
            {
                inRoomActs.StopAction(at);
            }
        }

        #region IOrderer

        /// <summary>
        /// Explicit implementation that exposes the component's gameObject to order code through
        /// IOrderer.
        /// </summary>
        GameObject IOrderer.gameObject => gameObject;

        #endregion
    }
}
