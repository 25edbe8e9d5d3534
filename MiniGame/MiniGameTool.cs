/*
 * DOTween extensions for SpriteRenderer: DoFade tweens only the alpha of its color, DoColor the
 * whole color. Both set the renderer as the tween target, so the tweens are tied to that renderer;
 * MiniGameCore uses DoFade to make the deadline blink.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace MiniGame
{
	public static class MiniGameTool
	{
		public static TweenerCore < Color , Color , ColorOptions > DoFade ( this SpriteRenderer sr , float endValue , float duration )
		{
			var r = DOTween.ToAlpha ( ( ) => sr.color , ( x ) => { sr.color = x; } , endValue , duration );
			r.SetTarget ( sr );
			return r;
		}

		public static TweenerCore < Color , Color , ColorOptions > DoColor ( this SpriteRenderer sr , Color endValue , float duration )
		{
			var r = DOTween.To ( ( ) => sr.color , x => { sr.color = x; } , endValue , duration );
			r.SetTarget ( sr );
			return r;
		}
	}
}
