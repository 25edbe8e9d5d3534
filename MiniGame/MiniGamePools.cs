/*
 * Ball and effect pools carrying an integer key for DictList lookup; MiniGameCore sets the key to
 * the ball id or to the hash of the effect prefab's name.
 */
using Core;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace MiniGame
{
	public class BallPool : ComponentPool < MiniGameBall > , IDictListEntry<int>
	{
		public int DictKey { get; set; }

		public BallPool ( MiniGameBall prefab , int capacity ) : base ( prefab , capacity ) { }
	}

	public class FxPool : ComponentPool < Transform > , IDictListEntry<int>
	{
		public int DictKey { get; set; }
		public FxPool ( Transform prefab , int capacity ) : base ( prefab , capacity ) { }
	}
}
