/*
 * Game room staffed by a host robot component on the same object instead of hired staff. Awake
 * fetches the robot, building the room starts it and adds it as a worker, and the room always
 * reports a worker ready. Each successful order pays the room service fee, with a money pop at the
 * orderer's leader.
 */
using Config;
using GameCode.AI;

namespace GameCode
{
    public class RoomGame : Room
    {
        private GameCode.AI.ServeRoomHostRobot _robot = null;

        protected override void Awake()
        {
            base.Awake();
            _robot = GetComponent<ServeRoomHostRobot>();
        }

        public override bool AnyWorkerReady()
        {
            return true;
        }

        protected override void OnBuildRoom()
        {
            base.OnBuildRoom();
            _robot.StartRobot(this);
            workers.Add(new Worker(_robot, this, null));
        }

        public override ItemType[] GetUsableItemTypes()
        {
            return new[] { ItemType.Bowling, ItemType.Billiard };
        }

        protected override void OnOrderStateChange(Order order)
        {
            if (order.status == OrderStatus.Success)
            {
                HotelManager.instance
                  .AddMoneyWithPop(GetRoomServiceMoneyGain(), order.orderer.Leader.gameObject, false);
            }
        }
    }
}
