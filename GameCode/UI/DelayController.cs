/*
 * Base for delayed UI controllers: entering arms a countdown of delay seconds, and the subclass's
 * Updating runs only on updates where that countdown's Update returns true.
 */
using System;
using Core;

namespace GameCode.UI
{
	[Serializable]
	public class DelayController : ActorController
	{
		public float delay;

		private DeltaTimeCd _delayCd;

		protected override void OnEnter()
		{
			_delayCd.cd = delay;
			_delayCd.Reset(false);
		}

		protected override void OnUpdate(float deltaTime)
		{
			if (_delayCd.Update(deltaTime, false))
			{
				Updating(deltaTime);
			}
		}

		protected virtual void Updating(float deltaTime)
		{
		}
	}
}
