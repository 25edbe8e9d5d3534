/*
 * Runs a car agent that brings a guest group to the hotel, parks, waits for its members and drives
 * away. It does this by swapping its behavior tree for trees loaded by name and filling in their
 * variables and tasks. The trees call back through the "ParkingDone" and "OnCarLeave" events. On
 * parking, the car moves from the road's runners to a parking slot and the group's guests are
 * spawned. On leaving, the car is routed from its slot's enter point onto a road. Guests who board
 * are kept in places, and orders drive the status HUD's progress bar.
 */
using GameCode.AI.Tasks;
using GameCode.Data;
using System;
using BehaviorDesigner.Runtime;
using Config;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GameCode.AI
{
    [Serializable]
    public class CarPlace
    {
        public int index;
        public Transform slot;
        public GuestController Controller { get; set; }
        public Vector2 Pos => slot.position;
        public bool HasMember => Controller != null;

        /// <summary>
        /// Hides the guest's object rather than destroying it, and keeps a reference to it in this
        /// place.
        /// </summary>
        public void GetIn(GuestController guest)
        {
            guest.gameObject.SetActive(false);
            Controller = guest;
        }
    }

    public class CarController : AgentController, IDirection, IActionProcessor, IOrderer, IMood
    {
        public CarPlace[] places;
        private AgentStatusHUD _statusHud;
        private AgentAnimator2D _animator;
        /// <summary>
        /// The factory receives a group id and looks the group up through HotelManager.FindGroup.
        /// </summary>
        private readonly LazyDataDefault<GuestGroup> _group = new LazyDataDefault<GuestGroup>(gId => Core.Singleton<HotelManager>.instance.FindGroup(gId));

        public Vector2 Direction { get; set; }
        public CarData CarData { get; set; }
        /// <summary>
        /// Passes the current CarData group id to _group, so CarData must be set before Group is
        /// read.
        /// </summary>
        public GuestGroup Group => _group.Get(CarData.GroupData.id);
        GameObject IOrderer.gameObject => gameObject;
        public void OnOrderStart(Order order)
        {
            StartProgress(order.timeLength);
        }

        public void OnOrderEnd(Order order)
        {
            _statusHud.StopProgress(order);
        }

        public void OnOrderCancel(Order order)
        {
            _statusHud.StopProgress(order);
        }

        /// <summary>
        /// Registers the two behavior tree events that the driving and leaving trees raise. The HUD
        /// ends up as the one created here on this transform.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _statusHud = GetComponentInChildren<AgentStatusHUD>();
            _animator = GetComponentInChildren<AgentAnimator2D>();
            behaviour.RegisterEvent("OnCarLeave", OnCarLeave);
            behaviour.RegisterEvent("ParkingDone", ParkingDone);
            _statusHud = AgentStatusHUD.Create(transform);
        }

        protected override void OnUpdate(float deltaTime)
        {
            UpdateStates(deltaTime);
            _statusHud.OnUpdate(deltaTime);
        }

        /// <summary>
        /// A zero or negative time shows no progress bar, so an order with timeLength 0 starts
        /// nothing.
        /// </summary>
        public void StartProgress(float time)
        {
            if (time <= 0) return;
            _statusHud.StartAction(time, gameObject);
        }

        public void StopProgress()
        {
            _statusHud.StopProgress(gameObject);
        }

        /// <summary>
        /// Searches by each place's index field, not by array position, and returns null when no
        /// place matches.
        /// </summary>
        public CarPlace FindPlace(int index)
        {
            foreach (var place in places)
            {
                if (place.index == index) return place;
            }
            return null;
        }

        /// <summary>
        /// Unlike FindPlace, this indexes the places array by position.
        /// </summary>
        public Vector2 DoorPos(int index)
        {
            return places[index].slot.position;
        }

        /// <summary>
        /// Checks array positions 0 to Size-1, so places must hold at least Size entries. For
        /// example, with Size 3 and positions 0 and 1 filled but 2 empty, it returns false.
        /// </summary>
        public bool IsAllMembersIn()
        {
            for (var i = 0; i < CarData.GroupData.Size; i++)
            {
                if (!places[i].HasMember)
                    return false;
            }

            return true;
        }

        public void Destroy()
        {
            gameObject.DestroyInstance();
        }

        /// <summary>
        /// The Unity object test skips the call when no RoadManager instance exists.
        /// </summary>
        private void OnDestroy()
        {
            if (Core.Singleton<RoadManager>.instance)
            {
                Core.Singleton<RoadManager>.instance.RemoveRunner(gameObject);
            }
        }

        /// <summary>
        /// Raised by the tree when the car must leave. It needs a parking slot matching
        /// CarData.locateId, or it logs an error and stays put.
        /// </summary>
        private void OnCarLeave()
        {
            var parking = (RoomParking)Core.ClassSingleton<RoomManager>.instance.FindOfType(RoomType.ParkingRoom);
            var slot = parking.FindOfLocateId(CarData.locateId);
            if (slot == null)
            {
                Core.Dbg.ErrorO(this, "没有停车位");
                return;
            }
            
            behaviour.ExternalBehavior = Core.ClassSingleton<AssetManager>.instance
                .GetFromTypeGroup<ExternalBehaviorTree>("CarLeave");
            behaviour.SetVariableValue("car", gameObject);
            ((SharedVector2) Tools.FindTask<SimpleMoveTo>(behaviour, "CarOut").position).Value = slot.enterPoint.position;
            var leave = Tools.FindTask<CarMoveTo>(behaviour, "CarLeave");
            var road = Core.Singleton<RoadManager>.instance.FindRoad(true, true);
            leave.StartPathEarly(road.EndPos);
            // Waiting stays true until the path to the road end is found. The callback then
            // inserts the car on the road using the path length, clears Waiting and hands the road
            // to the task.
            leave.Waiting = true;
            leave.PathComplete.AddEphemeral(path =>
            {
                road.InsertRunnerByPathLeft(gameObject, path.GetTotalLength());
                leave.Waiting = false;
                leave.SetRoad(road);
            });
            
            behaviour.FindTask<DestroyGuestGroup>().groupId.Value = CarData.GroupData.id;
            behaviour.EnableBehavior();
            // The slot is cleared only after the leave tree is enabled, and the car stays
            // referenced by the tree.
            slot.Clear();
        }

        /// <summary>
        /// Loads the arrive-and-park tree and points it at the parking room's ETC enter point, with
        /// no order wait.
        /// </summary>
        public void DriveAndPark()
        {
            behaviour.ExternalBehavior = Core.ClassSingleton<AssetManager>.instance
                .GetFromTypeGroup<ExternalBehaviorTree>("CarToHotel");
            behaviour.SetVariableValue("Car", gameObject);
            var parking = (RoomParking)Core.ClassSingleton<RoomManager>.instance.FindOfType(RoomType.ParkingRoom);
            behaviour.SetVariableValue("ParkingLot", parking);
            ((SharedVector2) behaviour.GetVariable("ETC Enter Point")).Value = parking.etcEnterPoint.position;
            behaviour.FindTask<WaitOrder>().maxWaitTime = 0f;
            // Road end positions are set only when the car is already a runner on a road.
            // Otherwise the tasks keep their defaults.
            if (Core.Singleton<RoadManager>.instance.FindRoadOfRunner(gameObject) is var road && road != null)
            {
                behaviour.FindTask<CarMoveFarmParkingSlot>().endPos.Value = road.EndPos;
                ((SharedVector2) Tools.FindTask<CarMoveTo>(behaviour, "Leave").endPos).Value = road.EndPos;
            }
            behaviour.FindTask<DestroyGuestGroup>().groupId.Value = CarData.GroupData.id;
            behaviour.EnableBehavior();
        }

        /// <summary>
        /// Raised by the tree once parked. The parking slot is the one the tree stored in its
        /// "ParkingSlot" variable.
        /// </summary>
        private void ParkingDone()
        {
            Core.Singleton<RoadManager>.instance.RemoveRunner(gameObject);
            ((ParkingSlot)behaviour.GetVariable("ParkingSlot").GetValue()).AddCar(this);
            Core.Singleton<HotelManager>.instance.SpawnGuestsInCar(Group);
        }

        public void EngineStartAndWaitMembersForLeave()
        {
            var name = "CarWaitLeave";
            // Returns early when the same tree is already running, so repeated calls don't restart
            // the wait.
            if (behaviour.ExecutionStatus == BehaviorDesigner.Runtime.Tasks.TaskStatus.Running && 
                behaviour.ExternalBehavior.name == name) return;
            behaviour.ExternalBehavior = Core.ClassSingleton<AssetManager>.instance
                .GetFromTypeGroup<ExternalBehaviorTree>(name);
            behaviour.SetVariableValue("car", gameObject);
            behaviour.EnableBehavior();
        }

        public void SetDirection(Vector2 dir)
        {
            Direction = dir;
            _animator.SetDirection(dir);
        }

        public void StopInDirection(Vector2 dir)
        {
            Direction = dir;
            _animator.Play(AgentAnimType.Idle, dir, false);
        }

        /// <summary>
        /// Any mood value pops the same "Parking" angry bubble.
        /// </summary>
        public void SetMood(int mood)
        {
            _statusHud.PopBigAngry("Parking");
        }
    }
}
