/*
 * Fades a CanvasGroup: entering resets the timer and sets alpha to startAlpha, then after the
 * inherited delay each update lerps toward endAlpha by the timer's percent.
 */
using System;
using Core;
using UnityEngine;

namespace GameCode.UI
{
	[Serializable]
	public class CanvasGroupAlphaController : DelayController
	{
		public CanvasGroup canvasGroup;

		public float startAlpha;

		public float endAlpha;

		public DeltaTimeCd time;

		protected override void OnEnter()
		{
			base.OnEnter();
			time.Reset(false);
			canvasGroup.alpha = startAlpha;
		}

		protected override void Updating(float deltaTime)
		{
			time.Update(deltaTime, false);
			canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, time.Percent);
		}
	}
}
