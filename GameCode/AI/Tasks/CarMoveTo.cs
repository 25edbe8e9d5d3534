/*
 * Moves a vehicle agent along its road runner, advancing only while no car ahead is within
 * stopDist. While Waiting is set or there is no runner, it stays Running without moving.
 */
using BehaviorDesigner.Runtime.Tasks;
using Core;
using UnityEngine;

namespace GameCode.AI.Tasks
{
	/// <summary>
	/// 沿道路移动,靠近前方车辆时停下
	/// </summary>
	[System.Serializable]
	[TaskCategory("AI/Car")]
	public class CarMoveTo : MoveTowards
	{
		public float stopDist = 1f;
		private float _stopDistSqr;
		private RoadManager.RoadRunner _runner;
		public bool Waiting { get; set; }
		protected override AgentType AgentType => AgentType.Vehicle;

		/// <summary>
		/// OnStart reassigns the runner, so a road set before OnStart is overwritten.
		/// </summary>
		public void SetRoad(RoadManager.Road road) => _runner = road.FindRunner(gameObject);

		public override void OnStart()
		{
			base.OnStart();
			_runner = Singleton<RoadManager>.instance.FindRunner(gameObject);
			// Squared once so the per-frame check needs no square root; for example, a stopDist of
			// 1.5 gives 2.25.
			_stopDistSqr = stopDist * stopDist;
		}

		public override TaskStatus OnUpdate()
		{
			if(Waiting || _runner is null)return TaskStatus.Running;
			
			var front = _runner.FindFront();
			Transform frontTransform = front?.runner.transform;
            
			if (frontTransform == null)
			{
				float dtA = Time.deltaTime;
				_runner.MoveRoad(dtA);
				return MoveUpdate(dtA);
			}
			//这里的stopDist负责前面车辆的刹车距离
			if (Vector2.SqrMagnitude(frontTransform.position - gameObject.transform.position) > _stopDistSqr)
			{
				float dtB = Time.deltaTime;
				_runner.MoveRoad(dtB);
				return MoveUpdate(dtB);
			}
			// Too close to the car in front, so it stays Running without advancing.
			return TaskStatus.Running;
		}
	}
}
