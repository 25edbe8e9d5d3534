/*
 * Shared fields of MiniGameCore, plus the serializable rule that maps a source ball id to the id
 * it merges into.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace MiniGame
{
	public partial class MiniGameCore
	{
		private             SimpleState      _gameState;
		private             DictList < BallPool > _ballPool;
		private             List < MiniGameBall  > _inGameBalls;
		private             DictList < FxPool > _blowFxPool;
	}

	[ System.Serializable ]
	public class MergeMethod
	{
		/// <summary>
		/// GetMergeResult uses the first rule whose sourceId matches.
		/// </summary>
		public int sourceId;
		public int resultId;
	}
}
