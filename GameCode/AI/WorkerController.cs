/*
 * A worker agent that takes orders from its room and serves them through a WorkerOrderServer, an
 * updater per worker that owns an OrderService. OnWorkEnter registers the server. OnWorkUpdate
 * feeds at most one new order per tick when there is capacity. OnWorkExit cancels unfinished
 * orders. The server ticks the service with the global time and unregisters itself once the
 * service is free and the worker is out of Work. Service callbacks are relayed back to the
 * worker's virtual hooks.
 */
using Config;
using Core;
using GameCode.Data;
using UnityEngine;

namespace GameCode.AI
{
	public class WorkerController : AgentController
	{
	    public Room Room { get; set; }
	    protected SimpleState state;
	    public EmployeeData Data { get; private set; }
	    protected WorkerOrderServer workerThread;
	    
	    protected override void Awake()
	    {
		    base.Awake();
		    // The layer 1 state is the one fired with ActionType values. It is found after
		    // base.Awake has registered the states, and IsState and SetWorkerStatus both depend on
		    // it.
		    state = FindStateOfLayer(1);
	    }

	    public bool IsState(ActionType stateId) => state.IsState((int)stateId);
		
		/// <summary>
		/// 处理特殊状态下的动作名字:厨师在切菜烤肉等情况
		/// </summary>
		/// <returns></returns>
		public virtual string CustomWorkAnimName()=>null;

		/// <summary>
		/// 开始服务线程队列
		/// </summary>
		/// <param name="count">最大可服务数目</param>
		protected void StartWorkerThread(int count)
		{
			// The server is created once. Later calls only change its serve limit, so the orders
			// it already holds are kept.
			if (workerThread is null)
			{
				workerThread = new WorkerOrderServer(count){worker = this};
			}
			else
			{
				workerThread.UpdateServeCount(count);
			}
		}

		public void UpdateWorkerData(EmployeeData data)
		{
			Data = data;
			// Null data leaves the existing server and its limit unchanged.
			if (data != null) StartWorkerThread(data.Config.serve);
		}

		protected override void OnUpdate(float deltaTime)
		{
			UpdateStates(deltaTime);
		}

		public void SetWorkerStatus(ActionType actionType)
		{
			// Without employee data, the status, the room's open status and the state all stay as
			// they are.
			if (Data == null) return;
			Data.status = (int)actionType;
			Room.UpdateRoomOpenStatus();
			state.FireStateNullable((int) actionType);
		}
		
        public bool OnGuestCalling(IOrderer guest)
        {
	        // Only an order already held for this guest is started; otherwise it returns false.
	        var order = workerThread.os.FindHoldingOrder(guest);
	        if (!(order is null))
	        {
				workerThread.os.StartServeOrder(order);
		        return true;
	        }
	        return false;
        }

        //实际工作
		//--------------------------------

		private float GetOrderTimeLength()
		{
			// Defaults to the ticket time, because UseTickTimeAsOrderServeTime starts as true.
			if (!UseTickTimeAsOrderServeTime)
			{//使用服务位置的服务时间
				return Room.GetRoomServiceTime();
			}
			else
			{//使用售票机服务时间
				return Room.GetRoomTicketTime();
			}
		}
	    
		private Order FeedingNewOrder()
		{
			// Capacity is checked before taking from the room, so no order is removed from the
			// room that cannot be served.
			if (!workerThread.CanServe()) return null;
			if (Room.TryGetOrder(out var order))
			{
				order.timeLength = GetOrderTimeLength();
				return order;
			}
			return null;
		}

		private void OnFoundNewOrder(Order order)
		{
			if (StartOrderImmediately)
			{
				workerThread.os.PushThenStart(order);
			}
			else
			{
				workerThread.os.PushAnOrder(order);
			}
		}

		//仅更新服服线程服务人数上限
		//不是直接调用OrderService.SetMaxServeCount避免游戏启动的时候提前设置服线程服务人数
		public void SetMaxServeCount(int count)
		{
			if (!(workerThread is null)) workerThread.os.maxServeCount = count;
		}

		private void OnWorkEnter() => workerThread.Start();

		private void OnWorkUpdate(float deltaTime)
		{
			var order = FeedingNewOrder();
			if (order != null) OnFoundNewOrder(order);
		}

	    protected virtual void OnWorkExit() => workerThread.os.CancelAll(OrderCancelType.ServiceShutdown);//工作线程关闭，取消没有完成的服务

	    public virtual void OnServeFinish(Order order) { }

	    public virtual void OnServeCancel(Order order) { }

	    public virtual void OnServeStart(Order order) { }

	    /// <summary>
	    /// When false, new orders are queued with PushAnOrder instead of being started at once.
	    /// </summary>
	    public virtual bool StartOrderImmediately { get; set; } = true;
	    public virtual bool UseTickTimeAsOrderServeTime { get; set; } = true;
	}

	/// <summary>
	/// 订单服务者 
	/// </summary>
	public class WorkerOrderServer : Core.ActorController, IOrderServer
	{
		public OrderService os;
		public WorkerController worker;
		/// <summary>
		/// False when the worker is destroyed or not in Work.
		/// </summary>
		bool IsWorking => worker && worker.IsState(ActionType.Work);

		public WorkerOrderServer(int count) => os = new OrderService(count) {server = this};

		public void UpdateServeCount(int count) => os.maxServeCount = count;
		
		public bool CanServe() => os.CanServeMore();

		public void Start() => this.Register();

		protected override void OnUpdate(float deltaTime)
		{
			os.ServeUpdate(TimeSystem.totalTime);
			// Stays registered while orders remain or the worker is in Work, then removes itself.
			// Start registers it again.
			if (os.IsFree() && !IsWorking) this.UnRegister();
		}

	    public void OnServeStart(Order order)
	    {
		    if (worker) worker.OnServeStart(order);
	    }

	    public void OnServeEnd(Order order)
	    {
		    if(worker)worker.OnServeFinish(order);
	    }

	    public void OnServeCancel(Order order)
	    {
		    if(worker)worker.OnServeCancel(order);
		    // The worker's cancel hook runs before the order is removed from the service.
		    os.RemoveOrder(order);
	    }
    }
}
