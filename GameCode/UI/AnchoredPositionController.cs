/*
 * After the inherited delay, each update advances the timer and sets the RectTransform's anchored
 * Y to the curve value at the timer's percent times pos.y, with X held at zero.
 */
using System;
using Core;
using UnityEngine;

namespace GameCode.UI
{
	[Serializable]
	public class AnchoredPositionController : DelayController
	{
		public RectTransform rectTransform;

		public AnimationCurve curve;

		[NonSerialized]
		public Vector2 pos;

		public DeltaTimeCd time;

		protected override void OnEnter()
		{
			base.OnEnter();
			time.Reset(false);
		}

		protected override void Updating(float deltaTime)
		{
			time.Update(deltaTime, false);
			rectTransform.anchoredPosition = new Vector2(0f, curve.Evaluate(time.Percent) * pos.y);
		}
	}
}
