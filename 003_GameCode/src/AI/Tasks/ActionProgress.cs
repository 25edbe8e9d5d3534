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

		/// <summary>
		/// A missing or negative length means the task runs until forced to end.
		/// </summary>
		private bool IsInfinity => timeLength is null || timeLength.Value < 0;

		/// <summary>
		/// A zero length finishes on the first update with no progress bar.
		/// </summary>
		private bool ZeroTime => timeLength.Value == 0;

		private IActionProcessor ActionProcessor
		{
			get
			{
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
			// No onStart call for zero length; with infinite length onStart runs but no timer
			// starts.
			if(ZeroTime)return;
			if (!IsInfinity)
			{
				ResetTime();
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
			
			if (IsInfinity) return TaskStatus.Running;
			
			// The timer is not reset after a pass, so once the length has passed each later update
			// adds one to the counter; with times 3 it ends on the third update past the length.
			if (TimeSystem.totalTime - _startTimeStamp >= timeLength.Value)
			{
                if (++_timesCounter >= times.Value)
                {
                    onComplete?.Invoke();
                    return TaskStatus.Success;
                }
			}
			
			return TaskStatus.Running;
		}

		public override void OnEnd()
		{
			// Callbacks are cleared so the next run must set them again.
			onStart = null;
			onComplete = null;
		}

		public void ForceComplete()
		{
			// Set so the next update sees the time as passed and the count as reached.
			_startTimeStamp = -timeLength.Value;
			_timesCounter = times.Value;
			StopProgress();
		}
    }
}
