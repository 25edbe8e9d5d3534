/*
 * Runs one room of the hotel scene: it keeps a queue of guest orders, the workers spawned for the
 * room's employees, and the room's items and named places. Awake wires up the orders, workers,
 * items, places and click area. Then InitRoom loads the room's data, and CompleteInitRoom
 * registers clock events and builds the room through UpdateLockStatus. Open or closed state is
 * recomputed from opening hours, working employees and preset items, whenever the clock, employee
 * status or item levels change. Serve rooms also track seat capacity, which caps how many orders
 * may be held or dealt at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using Config;
using Core;
using GameCode.AI;
using GameCode.Data;
using GameCode.UI;
using Pathfinding;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using RoomData = GameCode.Data.RoomData;

namespace GameCode
{
    /// <summary>
    /// Besides the order queue, this component is what workers, items and the room manager use to
    /// query places, items and open state; subclasses customise behaviour through the protected
    /// virtual hooks.
    /// </summary>
    public class Room : MonoBehaviour, IOrderContainer, IIdentity
    {
        /// <summary>
        /// Orders stay in this queue while they are pending and while they are served; TryGetOrder
        /// reads from it without removing anything, so an order leaves only through RemoveOrder,
        /// abort, purge in GetAnOrder or ClearOrders.
        /// </summary>
        public ReactiveCollection<Order> orders; //订单挂单队列
        /// <summary>
        /// Used both as the initial list capacity and as the hard limit in MakeOrder, which returns
        /// null once this many orders are queued.
        /// </summary>
        [NonSerialized] public int maxOrder = 128; //最大订单量

        /// <summary>
        /// Sum of empty seats over all preset items; refreshed by UpdateRoomSpaceCount and only
        /// kept current for serve rooms.
        /// </summary>
        public IntReactiveProperty ServeRoomSpaceLeft { get; } = new IntReactiveProperty(); //服务间需要的座位剩余量
        public int roomId; //房间Id
        /// <summary>
        /// Defaults to a single Center place so CenterPos resolves even when nothing is set in the
        /// inspector.
        /// </summary>
        public PlaceInfo[] places = new PlaceInfo[]
        {
            new PlaceInfo
            {
                type = RoomPlaceType.Center
            }
        }; //房间位置列表

        [SerializeField] public WorkSlot[] workSlots;

        protected RoomMonitor Monitor { get; private set; }
        private bool IsServeRoom => roomData.IsServeRoom;
        private bool InitLockState => HotelData.Data.Config.FindRoomOfId(Id).unlocked;

        /// <summary>
        /// Number of queued orders in Holding or Dealing status, clamped to MaxServeRoomSpace;
        /// recomputed from scratch in CalcOrderServeCount rather than incremented.
        /// </summary>
        private int OrderServingCount { get; set; } //当前服务量 = 服务、到达场景中客人

        
        #region 订单客户端系统: 请求/ 撤销/ 完成/ 取消

        [NonSerialized] public List<Worker> workers; //当前房间中的工人
        [NonSerialized] public RoomData roomData; //房间数据
        [NonSerialized] public RoomItem[] roomItems; //房间道具

        [SerializeField] private GameObject roof;

        [SerializeField] public RoomSetting setting;

        /// <summary>
        /// Returns the first non-static item in child order, or null when every item is static or
        /// there are none.
        /// </summary>
        public RoomItem DefaultRoomItem //获取可看做默认的道具
        {
            get
            {
                foreach (var item in roomItems)
                    if (!item.IsStatic)
                        return item;
                return null;
            }
        }

        public bool HasRoomSpace //获取房间是否有空的位置
        {
            get
            {
                // Only serve rooms are limited by seats; any other room reports space
                // unconditionally.
                if (!IsServeRoom) //非服务房无空间
                    return true;
                return ServeRoomSpaceLeft.Value > 0;
            }
        }


        private void InitOrder()
        {
            orders = new ReactiveCollection<Order>(new List<Order>(maxOrder));
        }

        public void ClearOrders()
        {
            // Cancels from a copy of the queue, so a Cancel call that changes orders cannot break
            // the enumeration; the queue is emptied afterwards regardless.
            var wait = new List<Order>(orders);
            foreach (var o in wait)
                o.Cancel(OrderCancelType.ServiceShutdown);
            orders.Clear();
        }

        private void AbortOrdersOf(IOrderer orderer)
        {
            if (orderer == null) return;
            // Materialised with ToArray because RemoveOrder mutates orders inside the loop, which
            // would otherwise invalidate the LINQ enumeration over the same collection.
            var abort = orders.Where(o => o.orderer.HasOrderer(orderer)).ToArray();
            foreach (var o in abort)
            {
                o.Cancel(OrderCancelType.OrdererAbort);
                RemoveOrder(o);
            }
        }

        private bool CanServeMore()
        {
            if (!IsServeRoom) //非服务房直接通过
                return true;
            // MaxServeRoomSpace starts at 0 and is only set after preset items finish spawning, so
            // a serve room refuses all orders until then; e.g. 4 seats with 4 orders holding or
            // dealing gives 4 < 4, false.
            return OrderServingCount < MaxServeRoomSpace;
        }

        /// <summary>
        /// Gate sequence: capacity first, then an order must be ready, and only then is the open
        /// state checked. A closed room cancels its whole queue here, so callers see false both for
        /// "nothing to do" and for "room shut".
        /// </summary>
        public bool TryGetOrder(out Order order)
        {
            order = null;
            if (!CanServeMore())
                return false;
            order = GetAnOrder();
            if (order == null)
                return false;
            // A non-zero CloseReason means closed; OpenNow is 0.
            if (IsRoomInOpenStatus() != 0) //房间出错,清空队列
            {
                ClearOrders();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first ready order in queue order. Dead orders found before it are purged on
        /// the way, and orders that are neither dead nor valid stay queued.
        /// </summary>
        private Order GetAnOrder()
        {
            if (orders.Count <= 0)
                return null;
            for (var i = 0; i < orders.Count; i++)
            {
                var o = orders[i];
                if (o.IsDead()) //移除没用的订单
                {
                    Dbg.ErrorO(this, $"移除失效订单: {o}");
                    // Decrementing i after RemoveAt keeps the loop on the element that shifted
                    // into this index, so no order is skipped.
                    orders.RemoveAt(i--);
                    continue;
                }

                if (o.IsValid()) //订单就绪
                    return o;
            }

            return null;
        }


        /// <summary>
        /// With group set, any queued order that contains someone from the same Group as orderer
        /// matches; without it, only an order that already lists this exact orderer matches.
        /// </summary>
        public Order FindOrder(IOrderer orderer, bool group = false) //查找客人的订单
        {
            foreach (var o in orders)
            foreach (var orderMaker in o.orderer.AllOrderer)
            {
                if (group && orderMaker.Group == orderer.Group) //组包含
                    return o;
                if (orderMaker == orderer) //直接匹配
                    return o;
            }

            return null;
        }

        /// <summary>
        /// Deduplicates per guest: an existing matching order is returned instead of a new one.
        /// When group is true the guest also joins that order's orderer set. Returns null when the
        /// queue is full, before any lookup.
        /// </summary>
        public Order MakeOrder(GameObject target, OrderType type = OrderType.Common,
            bool group = true) //生成一次订单
        {
            if (orders.Count >= maxOrder) return null;
            var guest = target.GetComponent<IOrderer>();
            var order = FindOrder(guest, group);
            if (order != null)
            {
                if (group)
                    order.orderer.AddOrderer(guest);
                return order;
            }

            // orderStartTime is taken from the global clock total, so waiting time can be measured
            // from here by whoever reads it.
            order = new Order
            {
                room = this,
                orderStartTime = TimeSystem.totalTime,
                type = type,
                orderer = new Orderer(guest),
                group = group
            };
            OnMakeOrder(order);
            orders.Add(order);
            return order;
        }

        public void RemoveOrder(Order order)
        {
            orders.Remove(order);
        }

        /// <summary>
        /// Entry point the order calls when its status changes; the serving count is refreshed
        /// before subclasses react, so OnOrderStateChange overrides see the updated count.
        /// </summary>
        public void _OnOrderStateChange(Order order)
        {
            // Canceled orders skip the recount. The abort path removes them from the queue itself,
            // and the count is taken again on the next state change.
            if (order.status != OrderStatus.Canceled)
                CalcOrderServeCount();
            OnOrderStateChange(order);
        }

        protected virtual void OnOrderStateChange(Order order)
        {
        }

        private void OnMakeOrder(Order order)
        {
        }

        /// <summary>
        /// Example: 5 orders holding or dealing with MaxServeRoomSpace 4 gives a count of 4, so
        /// CanServeMore reports false.
        /// </summary>
        private void CalcOrderServeCount()
        {
            OrderServingCount = 0;
            foreach (var order in orders)
                if (order.status == OrderStatus.Holding || order.status == OrderStatus.Dealing)
                    OrderServingCount++;
            OrderServingCount = Mathf.Min(OrderServingCount, MaxServeRoomSpace);
        }

        #endregion


        #region 员工管理

        private void InitWorker()
        {
            // Capacity comes from MaxWorker, i.e. the number of work slots, so workSlots must be
            // assigned before Awake runs.
            workers = new List<Worker>(MaxWorker);
        }

        /// <summary>
        /// Matches on the employee's locateId, not its id; FindWorkerOfId is the id-based lookup.
        /// </summary>
        public Worker FindWorkerOfIndex(int index)
        {
            foreach (var worker in workers)
                if (worker.data.locateId == index)
                    return worker;
            return null;
        }

        public Worker FindWorkerOfId(int id)
        {
            foreach (var worker in workers)
                if (worker.data.id == id)
                    return worker;
            return null;
        }


        /// <summary>
        /// Removes the worker from the list and notifies its data, but leaves its GameObject in the
        /// scene, unlike DestroyWorker, which also destroys the instance.
        /// </summary>
        public Worker DestroyWorkerOfId(int id) //移除一个工人
        {
            for (var i = 0; i < workers.Count; i++)
            {
                var worker = workers[i];
                if (worker.data.id != id)
                    continue;
                workers.RemoveAt(i);
                worker.data.OnDestroy();
                return worker;
            }

            return null;
        }

        public Worker LastWorker()
        {
            return workers.LastOrDefault();
        }

        public Worker FindWorker(GameObject target)
        {
            foreach (var worker in workers)
                if (worker.controller.gameObject == target)
                    return worker;
            return null;
        }


        public Worker DestroyWorker(GameObject target)
        {
            var worker = FindWorker(target);
            if (worker == null)
                return null;
            workers.Remove(worker);
            worker.data.OnDestroy();
            Tools.DestroyInstance(target, true);
            return worker;
        }

        /// <summary>
        /// onComplete runs immediately for an existing worker, which first gets the new data. For a
        /// new worker it runs later, once the model has been instantiated asynchronously.
        /// </summary>
        public void GetOrAddWorker(EmployeeData data, Action<Worker> onComplete) //争取员工对应工人
        {
            var worker = FindWorkerOfId(data.id);
            if (worker == null)
            {
                AddWorker(data, onComplete);
                return;
            }

            worker.UpdateData(data);
            onComplete?.Invoke(worker);
        }

        /// <summary>
        /// The worker is created and added to workers only inside the instantiation callback, so it
        /// is not findable until the asset has loaded.
        /// </summary>
        public void AddWorker(EmployeeData employee, Action<Worker> onComplete)
        {
            var prefab = AssetHelper.WorkerModelPrefab(ConfigEmployee.FindOfId(employee.id, true).path);
            var place = MapHelper.instance.RandomWorkerSpawnPoint();
            var pos = place.Random().position;
            UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle handle =
                ClassSingleton<AssetManager>.instance.InstantiateAsyncSafe(prefab, pos, workerGameObject =>
            {
                var worker =
                    new Worker(workerGameObject.GetComponent<WorkerController>(), this, employee);
                workers.Add(worker);
                OnCreateWorker(worker);
                onComplete?.Invoke(worker);
            });
            // The handle is tracked by startLoader only during initial loading (between InitRoom
            // and CompleteInitRoom); workers added later are not tracked.
            AddLoadingItem(ref handle);
        }

        public EmployeeData GetEmployee(int index)
        {
            return roomData.employees[index];
        }

        public int GetWorkerCount()
        {
            return roomData.EmployeeCount;
        }

        /// <summary>
        /// One worker per work slot.
        /// </summary>
        public int MaxWorker => workSlots.Length;

        protected virtual void OnCreateWorker(Worker worker)
        {
        }

        #endregion

        #region 工人排班

        /// <summary>
        /// Subclasses return their own schedule type; the base schedule just carries a reference
        /// back to this room.
        /// </summary>
        public virtual WorkerSchedule GetWorkingSchedule()
        {
            return new ScheduleWorking {Room = this};
        }

        #endregion


        public Vector2 CenterPos => FindPlace(RoomPlaceType.Center).Get().position;


        /// <summary>
        /// Sum of seat counts over preset items, set by UpdateMaxRoomSpace once build spawning
        /// finishes; stays 0 for rooms that never run that path.
        /// </summary>
        public int MaxServeRoomSpace { get; set; } = 0; //设置房间最大的服务人数


        #region 点击检测事件

        public Vector2 AreaCenter { get; private set; }

        private Transform GetAreaSelector()
        {
            return transform.Find("area_selector");
        }

        public PointerClick AreaClick { get; private set; }

        /// <summary>
        /// Looks for a child named "area_selector"; without it, AreaCenter and AreaClick stay unset
        /// and no click handler is attached.
        /// </summary>
        private void InitAreaSelector()
        {
            var collider = GetAreaSelector();
            if (collider == null)
                return;

            AreaCenter = collider.GetComponent<Collider2D>().bounds.center;
            AreaClick = collider.GetComponent<PointerClick>();
            EnableClickEvent(true);
        }

        public void EnableClickEvent(bool enable)
        {
            if (enable)
                AreaClick.clickEvent.AddListener(OnSelectRoom);
            else
                AreaClick.clickEvent.RemoveListener(OnSelectRoom);
        }


        /// <summary>
        /// Ignored entirely while the ClickGameItem feature flag is off. A locked room opens the
        /// build screen, and an unlocked one opens the room's service UI.
        /// </summary>
        private void OnSelectRoom(PointerEventData eventData)
        {
            if (!GameFeatures.ClickGameItem) return;
            Singleton<SoundManager>.instance.PlayClickSfx();

            // 展示选择房间建造界面
            if (!Unlocked)
            {
                UIHotelManage.OpenBuild(null);
                return;
            }

            UITool.OpenUIRoomWithService(this, room => { });
        }

        #endregion

        #region 实现UI命令接口

        public virtual ItemType[] GetUsableItemTypes()
        {
            return null;
        }

        #endregion

        #region 工具方法

        public virtual AgentAnimType ParseAnimType(ItemType itemType)
        {
            return itemType.ToAnimType();
        }

        public PlaceInfo FindPlace(RoomPlaceType type)
        {
            foreach (var placeInfo in places)
                if (placeInfo.type == type)
                    return placeInfo;

            return null;
        }

        /// <summary>
        /// Exact position equality is used; it matches because path targets are built from these
        /// same positions in FindShortestRoomPlace.
        /// </summary>
        private PlaceInfo FindPlace(Vector2 point, RoomPlaceType type)
        {
            foreach (var placeInfo in places)
                if (placeInfo.type == type && point == placeInfo.Get().position)
                    return placeInfo;

            return null;
        }

        /// <summary>
        /// True as soon as any item has one of the given types and is unlocked.
        /// </summary>
        protected bool ExitsUnlockedItem(params ItemType[] types)
        {
            foreach (var item in roomItems)
            foreach (var t in types)
                if (item.ItemType == t && item.Unlocked)
                    return true;
            return false;
        }

        /// <summary>
        /// True only with two or more places of this type; a single one returns false.
        /// </summary>
        public bool HasMultiPlace(RoomPlaceType type)
        {
            return places.Count(p => p.type == type) > 1;
        }

        /// <summary>
        /// Asks the seeker for a multi-target path and reports the place whose position was the
        /// chosen end point. onComplete is invoked asynchronously from the path callback, or
        /// synchronously when the room has a single place.
        /// </summary>
        public void FindShortestRoomPlace(Seeker seeker, RoomPlaceType type, Action<PlaceInfo> onComplete)
        {
            if (places.Length == 1)
            {
                // With only one place this returns it only if its type matches, otherwise null.
                onComplete?.Invoke(FindPlace(type));
                return;
            }

            var targets = places
                .Where(p => p.type == type)
                .Select(p => (Vector3) p.Get().position)
                .ToArray();
            // No place of this type: the error is logged and onComplete is not called at all.
            if (targets.Length == 0)
            {
                Dbg.ErrorO(this, $"寻找最短房间位置失败:{type}");
                return;
            }

            seeker.StartMultiTargetPath(seeker.transform.position, targets, true, path =>
            {
                var abPath = (ABPath) path;
                // originalEndPoint is the requested target, not the snapped node position, which
                // is why an equality lookup against place positions can find the place.
                var place = FindPlace(abPath.originalEndPoint, type);
                onComplete?.Invoke(place);
            });
        }

        #endregion

        #region 查询房间资源

        protected RoomItem FindRoomItemOfLocateId(int id)
        {
            foreach (var roomItem in roomItems)
                if (roomItem.locateId == id)
                    return roomItem;

            return null;
        }

        /// <summary>
        /// random picks from all matching usable items; otherwise the first in child order is
        /// returned, or null when none match.
        /// </summary>
        public RoomItem FindUsableItemOfTypeRandom(bool random = true, int userNum = 1,
            params ItemType[] itemType)
        {
            var usableItem = roomItems
                .Where(r => itemType.Contains(r.ItemType) && r.CanUse(userNum));
            return random ? usableItem.ToArray().Random() : usableItem.FirstOrDefault();
        }

        public RoomItem FindAnyUsableItem(int userNum = 1)
        {
            return roomItems
                .Where(r => r.CanUse(userNum)).ToArray().Random();
        }

        public RoomItem[] FindPresetItems()
        {
            return FindPresetItemsNoAlloc().ToArray();
        }

        /// <summary>
        /// Lazy filter over items that have a preset; used for seat sums and the serve-room open
        /// check without allocating an array.
        /// </summary>
        public IEnumerable<RoomItem> FindPresetItemsNoAlloc()
        {
            foreach (var roomItem in roomItems)
            {
                if (roomItem.Preset)
                    yield return roomItem;
            }
        }

        #endregion

        #region 接口: 角色与道具交互处理

        public virtual void OnPeopleEnter(GameObject people)
        {
        }

        /// <summary>
        /// The leaving person stops using every item, and then every order they belong to is
        /// cancelled as an orderer abort and removed from the queue.
        /// </summary>
        public virtual void OnPeopleLeave(GameObject people)
        {
            ClearUserStates(people);
            AbortOrdersOf(people.GetComponent<IOrderer>());
        }

        private void ClearUserStates(GameObject user)
        {
            LeaveItem(user);
        }

        public void LeaveItem(GameObject user)
        {
            foreach (var roomItem in roomItems)
                roomItem.EndUse(user);
        }

        #endregion


        #region 查询工作房道具工人

        public WorkSlot FindWorkSlotOfIndex(int index)
        {
            foreach (var workSlot in workSlots)
                if (workSlot.index == index)
                    return workSlot;

            // Logs and returns null when no slot has that index.
            Dbg.ErrorO(this, "房间工位未找到:" + index);
            return null;
        }

        public RoomItem FindRoomItemOfId(int id)
        {
            foreach (var roomItem in roomItems)
                if (roomItem.ItemData.id == id)
                    return roomItem;

            return null;
        }

        public RoomItem FindRoomItemOfType(ItemType type)
        {
            foreach (var roomItem in roomItems)
                if (roomItem.ItemType == type)
                    return roomItem;

            return null;
        }

        public virtual bool AnyWorkerReady()
        {
            return roomData.AnyEmployeeWorking();
        }

        /// <summary>
        /// Every employee entry with this id is updated, and the open state is recomputed only if
        /// at least one status actually changed.
        /// </summary>
        public void SetWorkerStatus(int id, ActionType action)
        {
            var a = false;
            foreach (var employee in roomData.employees.Where(employee => employee.id == id))
            {
                if (employee.status != (int) action)
                {
                    employee.status = (int) action;
                    a = true;
                }
            }
            if (a)
                UpdateRoomOpenStatus();
        }

        #endregion

        #region 工作房开关营业状态切换

        /// <summary>
        /// OpenNow is 0, so the default parameter 0 in SetRoomStatus and the literal 0 returned by
        /// IsRoomInOpenStatus both mean open.
        /// </summary>
        public enum CloseReason
        {
            NoWorker = 1, //工人不足
            CloseTime = 2, //时间原因
            NoPlace = 3, //无供使用的道具
            OpenNow = 0, //正常营业
        }

        /// <summary>
        /// True from InitRoom until CompleteInitRoom; it decides whether AddLoadingItem records
        /// handles.
        /// </summary>
        private bool IsLoading { get; set; }
        public RoomStatus Status => _status;

        /// <summary>
        /// Only status transitions notify OnRoomStatusChange; a closed room whose close reason
        /// changes while staying closed sends no notification.
        /// </summary>
        private void SetRoomStatus(RoomStatus status, CloseReason reason = 0)
        {
            if (_status == status)
                return;
            _status = status;
            OnRoomStatusChange(status, reason);
        }

        #endregion


        #region 房间初始化


        /// <summary>
        /// Order matters: InitWorker reads MaxWorker from workSlots, InitPlaces binds places to
        /// this transform so local positions resolve, and InitAreaSelector subscribes to the click
        /// component if one exists.
        /// </summary>
        protected virtual void Awake()
        {
            ClassSingleton<RoomManager>.instance.Register(this);
            InitOrder();
            InitWorker();
            InitItems();
            InitPlaces();
            WaitLines?.Init();
            startLoader = new AsyncLoadingHandles();
            InitAreaSelector();
        }


        private void OnDestroy()
        {
            // Removes every clock event registered with this room as target, so no open, close or
            // shutdown callback runs after destruction.
            ClassSingleton<TimeSystem>.instance?.ClearEventOfTarget(this);
            OnRoomDestroy();
        }

        protected virtual void OnRoomDestroy()
        {
        }

        private void InitItems()
        {
            // Items are gathered from children once here; each is given this room as owner, and
            // items added later are not included.
            roomItems = GetComponentsInChildren<RoomItem>();
            foreach (var roomItem in roomItems)
                roomItem.Owner = this;
        }

        private void InitPlaces()
        {
            foreach (var place in places)
                place.room = transform;
        }

        /// <summary>
        /// Must run before CompleteInitRoom; it throws when the hotel data has no entry for roomId.
        /// The scheduler is added only for staff room types.
        /// </summary>
        public void InitRoom()
        {
            IsLoading = true;
            roomData = HotelData.Data.FindRoomData(roomId);
            if (roomData == null)
                throw new Exception("初始化房间: " + name + ",数据丢失: " + roomId);

            // The global:: prefix is needed because the Config property of this class would
            // otherwise hide the Config namespace.
            if (global::Config.TypeUtility.IsStaffRoom(RoomType)) //餐厅和咖啡厅需要初始化排班
                gameObject.GetOrAddComponent<RoomScheduler>().InitByRoom(this);

            Monitor = GetComponentInChildren<RoomMonitor>();
            OnInitRoom();
        }

        /// <summary>
        /// Config here is the room's config data property. The hourly refresh is registered only
        /// when the first opening slot exists. Each enabled slot adds open and close events that
        /// recompute the state. A final shutdown event is added unless the last close time is -1.
        /// </summary>
        private void AddRoomTimeEvents()
        {
            if (Config.HasOpen1)
            {
                ClassSingleton<TimeSystem>.instance.AddEveryEvent(TimeType.Hour,
                    new TimeAction
                    {
                        title = "RoomStatusUpdate",
                        action = UpdateRoomOpenStatus, target = this
                    });
                AddOpenTimeEvent(roomData.Config.openTime);
            }


            if (Config.HasOpen2)
                AddOpenTimeEvent(roomData.Config.openTime2);
            if (Config.HasOpen3)
                AddOpenTimeEvent(roomData.Config.openTime3);
            if (Config.HasOpen1)
                AddCloseTimeEvent(roomData.Config.closeTime);
            if (Config.HasOpen2)
                AddCloseTimeEvent(roomData.Config.closeTime2);
            if (Config.HasOpen3)
                AddCloseTimeEvent(roomData.Config.closeTime3);

            var lastCloseTime = roomData.Config.GetLastCloseTime();
            if (lastCloseTime != -1)
                AddTimeAction("RoomShutdown", lastCloseTime, OnRoomShutdown);
        }

        /// <summary>
        /// Second half of initialisation: registers clock events, then builds or locks the room
        /// from saved data, and only then ends the loading phase.
        /// </summary>
        public void CompleteInitRoom()
        {
            AddRoomTimeEvents();
            UpdateLockStatus(roomData.unlocked);
            IsLoading = false;
        }

        public void AddLoadingItem(ref UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle handle)
        {
            if (!IsLoading)
                return;
            startLoader.AddHandle(ref handle);
        }

        protected virtual void OnInitRoom()
        {
        }

        private void AddOpenTimeEvent(int time)
        {
            AddTimeAction("RoomOpen", time, UpdateRoomOpenStatus);
        }

        private void AddCloseTimeEvent(int time)
        {
            AddTimeAction("RoomClose", time, UpdateRoomOpenStatus);
        }

        private void AddTimeAction(string title, int time, Action action)
        {
            ClassSingleton<TimeSystem>.instance.AddTimeEvent(new TimeAction
            {
                timeId = time,
                title = title,
                action = action,
                target = this
            });
        }

        /// <summary>
        /// Checks run in a fixed order, so the reported reason is the first failing one: outside
        /// hours wins over missing workers, which wins over missing items.
        /// </summary>
        protected virtual CloseReason IsRoomInOpenStatus() //判断房间能否开业
        {
            if (!InOpenTime())
                return CloseReason.CloseTime;
            if (!AnyWorkerReady())
                return CloseReason.NoWorker;
            if (!CheckRoomUsableItems())
                return CloseReason.NoPlace;
            return 0;
        }

        protected virtual bool CheckRoomUsableItems() //检查营业所需的道具状态
        {
            // A serve room without any preset item cannot open; other rooms always pass this
            // check.
            if (IsServeRoom && !FindPresetItemsNoAlloc().Any())
                return false;
            return true;
        }

        public void UpdateRoomOpenStatus()
        {
            var reason = IsRoomInOpenStatus();
            if (reason == 0)
                SetRoomStatus(RoomStatus.Open);
            else
                SetRoomStatus(RoomStatus.Close, reason);
        }

        protected virtual void OnRoomShutdown()
        {
        }

        protected virtual void OnRoomStatusChange(RoomStatus status, CloseReason reason)
        {
            if (Monitor)
                Monitor.SetRoomStatus(this, reason);
        }

        #endregion

        //建造道具生成队列token数量
        private int _buildItemSpawnCount;

        /// <summary>
        /// Also true when no unlocked items were queued, because the counter then never leaves 0.
        /// </summary>
        public bool HasBuiltCompleted => _buildItemSpawnCount <= 0;

        private void BuildRoom(RoomData data)
        {
            BuildRoomItems(data);
            OnBuildRoom();
        }

        /// <summary>
        /// Locked rooms show the activeInLocked objects and hide the unlocked set; OnBuildRoom does
        /// the reverse.
        /// </summary>
        protected virtual void OnRoomLocked()
        {
            setting.SetUnlockState(true);
        }

        protected virtual void OnBuildRoom()
        {
            setting.SetUnlockState(false);
        }

        /// <summary>
        /// Unlocked items are spawned and counted in _buildItemSpawnCount; locked ones only receive
        /// their data. Entries whose type is ignored on build, or whose locateId matches no child
        /// item, are skipped; a missing match is logged.
        /// </summary>
        private void BuildRoomItems(RoomData data)
        {
            if (data.items == null) return;
            foreach (var item in data.items)
            {
                if (item.ItemType.IgnoreOnBuild())
                    continue;
                var roomItem = FindRoomItemOfLocateId(item.locateId);
                if (roomItem == null)
                {
                    Dbg.ErrorO(this, "初始化房间道具错误: 道具配置未找到, 位置Id: " + item.locateId);
                    continue;
                }

                if (item.Unlocked) //直接初始化
                {
                    _buildItemSpawnCount++;
                    roomItem.SetItemDataAndSpawn(item, RoomItemBuildSpawn);
                    continue;
                }

                roomItem.ItemData = item; //仅赋值
            }
        }

        protected virtual void UpdateRoomSpaceCount()
        {
            // Example: two preset items with 3 and 2 empty seats give 5 seats left.
            ServeRoomSpaceLeft.Value = FindPresetItemsNoAlloc().Sum(item => item.Preset.EmptySeatCount);
        }

        protected virtual void UpdateMaxRoomSpace()
        {
            MaxServeRoomSpace = FindPresetItemsNoAlloc().Sum(item => item.Preset.seats.Count);
        }

        public virtual void OnItemUseStart(RoomItem item, GameObject user)
        {
        }

        public virtual void OnItemUseEnd(RoomItem item, GameObject user)
        {
        }

        /// <summary>
        /// Seat changes only matter for serve rooms; other rooms keep ServeRoomSpaceLeft untouched.
        /// </summary>
        public void OnRoomSeatChange()
        {
            if (IsServeRoom)
                UpdateRoomSpaceCount();
        }

        /// <summary>
        /// Spawn callback for items created during build; when the last pending spawn reports back,
        /// completion runs once.
        /// </summary>
        private void RoomItemBuildSpawn(RoomItem item)
        {
            OnRoomItemBuildSpawn(item);
            _buildItemSpawnCount--;
            if (HasBuiltCompleted)
                OnRoomItemsBuildSpawnComplete();
        }

        private void OnRoomItemBuildSpawn(RoomItem item)
        {
            item.OnBuildSpawn();
        }

        /// <summary>
        /// After all build spawns, each item gets its iso sorting. Serve rooms then compute
        /// capacity before free seats so the two numbers are taken from the same spawned presets.
        /// </summary>
        private void OnRoomItemsBuildSpawnComplete()
        {
            foreach (var item in roomItems)
                item.AttachIsoSorting();
            if (!IsServeRoom) return;
            UpdateMaxRoomSpace();
            UpdateRoomSpaceCount();
        }

        /// <summary>
        /// Callback after an item respawns at a new level. Other items re-sort against it, and
        /// serve rooms refresh capacity and free seats. The open state is rechecked only when the
        /// item is at level 1 or below.
        /// </summary>
        private void OnSpawnNewLevelItemGameObject(RoomItem item)
        {
            foreach (var oldItem in roomItems)
                if (oldItem != item)
                    oldItem.ReAttachIsoSorting(item);
            if (!IsServeRoom) return;
            if (item.ItemData.level <= 1)
                UpdateRoomOpenStatus();
            UpdateMaxRoomSpace();
            UpdateRoomSpaceCount();
        }

        public bool InOpenTime()
        {
            return InOpenTime(TimeSystem.seconds);
        }

        public bool InOpenTime(float time)
        {
            return roomData.InOpenTime(time);
        }

        /// <summary>
        /// Returns the first of the three configured open times, checked in slot order, that is
        /// later than currTime once both are converted to seconds, or 0 when none is later.
        /// </summary>
        public int GetMostRecentOpenTime(int currTime)
        {
            var c = roomData.Config;
            var sec = currTime.ToSeconds();
            if (c.openTime.ToSeconds() > sec)
                return c.openTime;
            if (c.openTime2.ToSeconds() > sec)
                return c.openTime2;
            return c.openTime3.ToSeconds() > sec ? c.openTime3 : 0;
        }

        /// <summary>
        /// Same rule as GetMostRecentOpenTime applied to the three close times, with 0 meaning no
        /// later close time.
        /// </summary>
        public int GetMostRecentCloseTime(int currTime)
        {
            var c = roomData.Config;
            var sec = currTime.ToSeconds();
            if (c.closeTime.ToSeconds() > sec)
                return c.closeTime;
            if (c.closeTime2.ToSeconds() > sec)
                return c.closeTime2;
            return c.closeTime3.ToSeconds() > sec ? c.closeTime3 : 0;
        }

        public bool InCloseTime()
        {
            return !InOpenTime();
        }


        /// <summary>
        /// Paired with OnAfterItemLevelUp: the old item object is cleared first, and the after-hook
        /// then respawns the item from its updated data.
        /// </summary>
        public void OnBeforeItemLevelUp(RoomItem item)
        {
            item.ClearOldItem();
        }

        public virtual void OnAfterItemLevelUp(RoomItem item)
        {
            if (item == null)
            {
                Dbg.ErrorO(this, "OnAfterItemLevelUp item not found");
                return;
            }

            item.OnLevelUp();
            item.SetItemDataAndSpawn(item.ItemData, OnSpawnNewLevelItemGameObject);
        }

        public void OnItemGameObjectSpawned(RoomItem item)
        {
        }

        #region 房间锁定状态

        /// <summary>
        /// The roof is visible only while locked. Unlocking builds the room from roomData, so
        /// roomData must already be loaded, as InitRoom ensures.
        /// </summary>
        public void UpdateLockStatus(bool unlocked)
        {
            if (roof)
                roof.SetActive(!unlocked);
            if (unlocked)
                BuildRoom(roomData);
            else
                OnRoomLocked();
        }


        /// <summary>
        /// Building a new room goes through the same unlock path as loading an unlocked one.
        /// </summary>
        public virtual void OnBuildNewRoom()
        {
            UpdateLockStatus(true);
        }

        #endregion


        #region 配置参数

        public Config.ConfigRoom.Data Config => roomData.Config;
        public Config.RoomType RoomType => Config.roomType;

        public float GetRoomServiceTime()
        {
            return roomData.CalcServeTime();
        }

        public float GetRoomTicketTime()
        {
            return roomData.CalcTicketTime();
        }

        public float GetRoomServiceMoneyGain()
        {
            return roomData.CalcServiceIncome();
        }

        public float GetRoomTicketMoneyGain()
        {
            return roomData.CalcTicketIncome();
        }

        public int GetRoomPowerCost()
        {
            return roomData.CalcPowerCost();
        }

        /// <summary>
        /// Parking and guest rooms earn per hour; serve rooms earn per service, see IsTimesGain.
        /// </summary>
        public bool IsHourGain => RoomType == RoomType.ParkingRoom || RoomType == RoomType.GuestRoom;

        public bool IsTimesGain => IsServeRoom;

        #endregion

        /// <summary>
        /// False before InitRoom has loaded roomData.
        /// </summary>
        public bool Unlocked => roomData != null && roomData.unlocked;

        #region 服务员请求接口: 服务房间独立模块s

        /// <summary>
        /// Workers are asked in list order and the first controller that accepts the call handles
        /// the guest; if none accepts, the call is dropped.
        /// </summary>
        public void CallingServer(IOrderer guest)
        {
            foreach (var worker in workers)
                if (worker.controller.OnGuestCalling(guest)) //寻找一个响应的工人进行处理
                    return;
        }

        #endregion

        #region IIdentity

        public int Id => roomId;

        #endregion

        #region WaitLine 等待区

        [SerializeField] private WaitLines waitLines;

        /// <summary>
        /// Requires an Enter place; FindPlace returns null when none is configured.
        /// </summary>
        public PosDir EnterPlace => FindPlace(RoomPlaceType.Enter).Get();
        public WaitLines WaitLines => waitLines;

        #endregion

        private RoomStatus _status;

        /// <summary>
        /// Collects asset handles started during the loading phase via AddLoadingItem.
        /// </summary>
        public AsyncLoadingHandles startLoader;
    }


    /// <summary>
    /// Pairs a spawned worker controller with its employee data and room; the constructor also
    /// pushes data and room into the controller.
    /// </summary>
    public class Worker
    {
        public WorkerController controller;
        public EmployeeData data;
        public Room room;

        /// <summary>
        /// Uses Unity's null check so a destroyed controller also yields null.
        /// </summary>
        public GameObject GameObject => controller == null ? null : controller.gameObject;


        public Worker(WorkerController controller, Room room, EmployeeData data = null)
        {
            controller.UpdateWorkerData(data);
            controller.Room = room;
            this.controller = controller;
            this.room = room;
            this.data = data;
        }

        /// <summary>
        /// Skips the update when the same data object is passed. The controller is refreshed only
        /// while it still exists, but the stored data is replaced either way.
        /// </summary>
        public void UpdateData(EmployeeData employee)
        {
            if (employee == data) return;
            if (controller)
                controller.UpdateWorkerData(employee);
            data = employee;
        }
    }

    /// <summary>
    /// A named position in a room, stored either in world space or relative to the room's
    /// transform.
    /// </summary>
    [Serializable]
    public class PlaceInfo
    {
        public RoomPlaceType type;
        public PosDir place;
        public bool local;
        [NonSerialized] public Transform room;

        /// <summary>
        /// When local is set and the room transform is bound by Room.InitPlaces, the stored
        /// position is converted to world space; otherwise it is returned as stored.
        /// </summary>
        public PosDir Get()
        {
            return GetPlace(room);
        }

        private PosDir GetPlace(Transform parent)
        {
            var pd = place;
            if (local && parent)
            {
                pd.position = parent.TransformPoint(pd.position);
                return pd;
            }
            return pd;
        }
    }

    /// <summary>
    /// Inspector-configured objects toggled by lock state; either list may be null.
    /// </summary>
    [Serializable]
    public class RoomSetting
    {
        public bool mirror;
        public List<GameObject> activeInLocked;
        public List<GameObject> activeInUnLocked;

        /// <summary>
        /// locked true activates activeInLocked and deactivates activeInUnLocked; false does the
        /// opposite.
        /// </summary>
        public void SetUnlockState(bool locked)
        {
            if (activeInLocked != null)
            {
                foreach (var go in activeInLocked)
                    go.SetActive(locked);
            }
            if (activeInUnLocked != null)
            {
                foreach (var go in activeInUnLocked)
                    go.SetActive(!locked);
            }
        }
    }
}
