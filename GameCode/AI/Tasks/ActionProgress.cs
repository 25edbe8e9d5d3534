/*
 * A behaviour-tree action that runs for a set number of timed passes, can drive a progress display
 * found on the actor, and calls the onStart and onComplete hooks. A null or negative length keeps
 * it Running until ForceComplete raises the counter to times. A zero length finishes on the first
 * update. OnEnd clears both hooks, so callers must set them again before each run.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;
using UnityEngine;

namespace GameCode.AI.Tasks
{
	[System.Serializable]
	[TaskCategory("AI")]
	public class ActionProgress : Action
	{
		public SharedInt times = 1;
		public SharedFloat timeLength;
		public SharedGameObject actor;
		public System.Action onStart;
		public System.Action onComplete;
		public bool useProcessor = true; 
		private float _startTimeStamp;
		private int _timesCounter;

		private bool IsInfinity => timeLength is null || timeLength.Value < 0;

		private bool ZeroTime => !(timeLength is null) && timeLength.Value == 0;

		private IActionProcessor ActionProcessor
		{
			get
			{
				// Returns null when there is no actor. An actor without the processor logs an
				// error and also gives null.
				if (actor.Value == null) return null;
                var processor = actor.Value.GetComponent<IActionProcessor>();
                if(processor is null)Dbg.ErrorT(this, $"没有进度条显示器:{actor.Value}");
                return processor;
			}
		}

		public void ResetTime()
		{
			_timesCounter = 0;
			_startTimeStamp = TimeSystem.totalTime;
		}

		public override void OnStart()
		{
			// A zero length skips the reset and onStart, and OnUpdate then finishes at once.
			if(ZeroTime)return;
			ResetTime();
			if (!IsInfinity)
			{
				StartProgress();
			}
			onStart?.Invoke();
		}

		private void StartProgress()
		{
			if (useProcessor) ActionProcessor?.StartProgress(timeLength.Value);
		}

		private void StopProgress()
		{
			if (useProcessor) ActionProcessor?.StopProgress();
		}

		public override TaskStatus OnUpdate()
		{
			if (ZeroTime)
			{
				onComplete?.Invoke();
				return TaskStatus.Success;
			}
			
			if (IsInfinity)
			{
				if (_timesCounter < times.Value) return TaskStatus.Running;
				onComplete?.Invoke();
				return TaskStatus.Success;
			}
			
			// The timer restarts after each pass, so the counter counts whole lengths;
			// with times 3 it ends after three lengths have passed.
			if (TimeSystem.totalTime - _startTimeStamp >= timeLength.Value)
			{
                if (++_timesCounter >= times.Value)
                {
                    onComplete?.Invoke();
                    return TaskStatus.Success;
                }
                _startTimeStamp = TimeSystem.totalTime;
			}
			
			return TaskStatus.Running;
		}

		public override void OnEnd()
		{
			onStart = null;
			onComplete = null;
		}

		public void ForceComplete()
		{
			// Setting the start stamp to minus the length makes the elapsed check pass on the next
			// update, and the counter at times ends the run. For example, with length 2 and times
			// 3, the counter becomes 4, which is at least 3, so the action returns Success.
			if (!IsInfinity) _startTimeStamp = -timeLength.Value;
			_timesCounter = times.Value;
			StopProgress();
		}
    }
}
