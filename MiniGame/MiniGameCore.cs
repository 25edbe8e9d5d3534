/*
 * Runs the player's turn loop and the end of a round. Each GameRun frame updates the balls, hangs
 * a new ball when the spawn cooldown allows, applies click and drag input, and switches to GameEnd
 * once a ball has reached the deadline. Balls just below the line make it blink. GameEnd pops the
 * remaining balls from top to bottom and then shows the end screen. Reaping a ball pays an
 * external earning, limited by a per-config allowance that is kept in PlayerPrefs and refilled
 * each calendar day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace MiniGame
{
	public partial class MiniGameCore : Singleton<MiniGameCore>
	{
		public Transform       spawnPoint;
		public SpriteRenderer  deadline;
		private DeltaTimeCd    _spawnCd;
		private Tweener        _deadlineShakeTweener;
		private IDisposable    _scoreSubscribe;
		private bool           _deadAlert;
		/// <summary>
		/// Set by CheckDeadEnd and acted on at the end of the same run frame.
		/// </summary>
		private bool           _gameEnding;
		public  bool           startOnPlay;
		public  bool           fitScreen;
		public  Config[]       configs;
		public  float          spawnInterval = 1.5f;
		public  float          dragSpeed     = 0.4f;
		public  int            spawnSizeMax  = 40;
		public  int            spawnSizeMin  = 30;
		/// <summary>
		/// Height of the warning band below the deadline.
		/// </summary>
		private float          _deadAlertY   = 1f;

		private         MiniGameBall CurrBall   { get; set; }
		private         MiniGameBall LastBall   { get; set; }
		private         int          CurrMaxSize { get; set; }
		private         GameRunMetaData RunData { get; set; }
		private readonly RaycastHit2D[] _clickHits = new RaycastHit2D[8];

		private void InitRunState() { _spawnCd = new DeltaTimeCd ( spawnInterval ); }

		private void SpawnPlayerBall ( )
		{
			CurrBall = SpawnBallSmart ( );
			CurrBall.SpawnToHang ( );
			LastBall = CurrBall;
		}

		/// <summary>
		/// The upper size bound is spawnSizeMin until the largest ball on the board exceeds it,
		/// then follows that ball up to spawnSizeMax. With the defaults 30/40: a largest size of 25
		/// gives 30, 35 gives 35, and 50 gives 40.
		/// </summary>
		private MiniGameBall SpawnBallSmart ( )
		{
			int num = 0;
			if ( CurrMaxSize < spawnSizeMin ) num = spawnSizeMin;
			else num                              = Mathf.Min ( CurrMaxSize , spawnSizeMax );
			return SpawnBallRangeRandom ( 0 , num );
		}

		private void UpdateCurrMaxSize ( )
		{
			// An empty board gives 0; the hanging ball is counted too, since it is in the live
			// list.
			CurrMaxSize = 0;
			foreach ( MiniGameBall ball in _inGameBalls )
			{
				if ( ball.size > CurrMaxSize ) CurrMaxSize = ball.size;
			}
		}

		public void StartFadeDeadline ( )
		{
			// Does nothing while a blink tween exists. The tween fades alpha to 1 over 0.5 s and
			// bounces forever until StopFadeDeadline kills it.
			if ( _deadlineShakeTweener != null ) return;
			_deadlineShakeTweener = deadline.DoFade ( 1 , .5f ).SetLoops ( -1 , LoopType.Yoyo );
			_deadlineShakeTweener.onComplete += ( ) => { _deadlineShakeTweener = null; };
		}

		private void StopFadeDeadline ( )
		{
			if ( _deadlineShakeTweener != null )
			{
				_deadlineShakeTweener.Kill ( );
				_deadlineShakeTweener = null;
			}
			// Hides the line by setting its alpha to zero instead of deactivating it.
			Color c = deadline.color;
			c.a            =  0;
			deadline.color =  c;
		}

		public  void ShowDeadline    ( ) { StopFadeDeadline ( ); deadline.color = Color.white; }

		private void ReleaseBall ( Vector2 pos )
		{
			if ( CurrBall == null ) return;
			if ( !CurrBall.IsDraggable ) return;
			pos.x = ClampX ( pos.x , CurrBall.Radius );
			CurrBall.StartFall ( pos.x );
			// Clearing CurrBall lets the per-frame spawn check hang the next ball once the
			// cooldown allows.
			CurrBall = null;
			_spawnCd.Reset ( false );
		}

		private void DragBall ( Vector2 delta )
		{
			if ( CurrBall == null ) return;
			if ( !CurrBall.IsDraggable ) return;
			// The delta has already been multiplied by frame time; the move is scaled by
			// dragSpeed, so 2 becomes 0.8 with the default 0.4.
			if ( Mathf.Abs ( delta.x ) >= .01f )
			{
				float x   = delta.x * dragSpeed;
				Vector3 v = CurrBall.transform.position;
				v.x = ClampX ( v.x + x , CurrBall.Radius );
				CurrBall.DragHorizontal ( v );
			}
		}

		/// <summary>
		/// Keeps the ball's center at least one radius inside the walls: with a width of 5.625 and
		/// a radius of 0.5, x is limited to [-2.3125, 2.3125].
		/// </summary>
		private float ClampX ( float x , float radius )
		{
			var max = WorldSize.x / 2;
			return Mathf.Clamp ( x , -max + radius , max - radius );
		}

		private void SpawnPlayerBall ( float deltaTime )
		{
			// Spawning waits while a draggable ball is still hanging.
			if ( CurrBall != null && CurrBall.IsDraggable ) return;
			if ( _spawnCd.Update ( deltaTime ) ) SpawnPlayerBall ( );
		}

		private void OnGameRunEnter ( )
		{
			RunData = new GameRunMetaData ( );
			// The previous run's subscription is disposed so the UI follows only the new score.
			_scoreSubscribe?.Dispose ( );
			_scoreSubscribe = RunData.score.Subscribe ( Singleton < MiniGameUI >.instance.OnSubscribeScore );
			_gameEnding     = false;
		}

		private void OnGameRunUpdate ( float deltaTime )
		{
			// Cleared every frame; a CheckDeadEnd call this frame that finds a ball in the warning
			// band sets it again.
			_deadAlert = false;
			UpdateBalls ( deltaTime );
			SpawnPlayerBall ( deltaTime );
			HandleInput ( deltaTime );
			if ( _gameEnding ) SetGameState ( GameState.GameEnd );
			else
			{
				if ( !_deadAlert ) StopFadeDeadline ( );
			}
		}

		private void OnGameRunExit ( ) { }

		private void HandleInput ( float deltaTime )
		{
			MiniGameInputController c = Singleton < MiniGameInputController >.instance;
			if ( c.IsClicked )
			{
				// A zero-length cast at the click point finds up to 8 colliders under it. The
				// current ball is dropped at the click x only when no hit ball accepts Reap.
				int cnt = Physics2D.RaycastNonAlloc ( c.ClickWorldPos , Vector2.zero , _clickHits );
				for ( int i = 0 ; i < cnt && i < _clickHits.Length ; i++ )
				{
					RaycastHit2D hit  = _clickHits[ i ];
					var          ball = hit.collider.GetComponent < MiniGameBall > ();
					if ( ball && ball.Reap ( ) ) return;
				}
				ReleaseBall ( c.ClickWorldPos );
			}
			else if ( c.IsDragReleased ) { ReleaseBall ( default ); }
			else if ( c.IsDragging ) { DragBall ( c.DeltaPos * deltaTime ); }
		}

		private void DeadAlert ( )
		{
			_deadAlert = true;
			StartFadeDeadline ( );
		}

		public bool CheckDeadEnd ( float y )
		{
			// Ignored outside GameRun. With the deadline at y 4, a ball at 4.2 ends the game, 3.5
			// raises the alarm, and 2.9 does nothing.
			if ( !IsGameState ( GameState.GameRun ) ) return false;
			var dl = deadline.transform.position.y;
			if ( y >= dl )
			{
				_gameEnding = true;
				return      true;
			}
			if ( y >= dl - _deadAlertY )
			{
				DeadAlert ( );
				return    false;
			}
			return false;
		}

		/// <summary>
		/// Only a hit by the most recently spawned ball resets the spawn cooldown.
		/// </summary>
		public void OnBallHit ( MiniGameBall ball ) { if ( LastBall == ball ) _spawnCd.Reset ( true ); }

		private void OnGameEndEnter ( )
		{
			Singleton < MiniGameSound >.instance.PlayFx ( "end" );
			ShowDeadline ( );
			StartCoroutine ( GameEnding ( ) );
		}

		private IEnumerator GameEnding ( )
		{
			// After a 2 s pause the balls are popped, and only then is the final score read and
			// shown.
			yield return new WaitForSeconds ( 2 );
			yield return StartCoroutine ( BlowBalls ( ) );
			int score = RunData.score.Value;
			Singleton < MiniGameUI >.instance.ShowEndUI ( score );
		}

		private IEnumerator BlowBalls ( )
		{
			if ( CurrBall )
			{
				UnSpawnBall ( CurrBall );
				CurrBall = null;
			}
			// Physics is turned off first so the remaining balls stay put while they are removed
			// one by one.
			foreach ( MiniGameBall ball in _inGameBalls ) ball.Rigidbody2D.simulated = false;
			// Pops from highest to lowest, 0.1 s apart, over a snapshot, because UnSpawnBall
			// removes from the list.
			foreach ( MiniGameBall ball in _inGameBalls.OrderByDescending ( b => b.Rigidbody2D.position.y ).ToArray ( ) )
			{
				ball.BlowUp ( );
				UnSpawnBall ( ball );
				yield return new WaitForSeconds ( .1f );
			}
			ClearGame ( );
		}

		public void ReapBall ( MiniGameBall ball )
		{
			ball.BlowUp ( );
			// Nothing is paid once today's allowance reaches 0.
			float earnRemain = GetCurrMaxEarn ( );
			if ( earnRemain > 0 )
			{
				float earn = Extension?.GetExternalEarn ( ) ?? 0;
				// Pays the external earning times the config multiplier, capped by the allowance.
				// With 50 remaining, 10 × 3 pays 30 and leaves 20; with 20 remaining, the same
				// request pays 20 and leaves 0.
				var   real = Earn ( earnRemain , earn * CurrConfig.earn );
				Singleton < MiniGameUI >.instance.JumpScore ( gameCamera.WorldToScreenPoint ( ball.Rigidbody2D.position ) , ( int ) real );
				Extension?.OnOutput ( real );
			}
		}

		private string DateKey => "_MiniGameDate_" + CurrConfig.id;

		private string EarnKey => "_MiniGameEarn_" + CurrConfig.id;

		private float GetCurrMaxEarn ( )
		{
			string  key  = DateKey;
			// Without a stored date the default DateTime is used, so the first call of all refills
			// the allowance.
			DateTime time = DateTime.Parse ( PlayerPrefs.GetString ( key , default ( DateTime ).ToString ( ) ) );
			DateTime dt1 = new DateTime ( time.Year , time.Month , time.Day );
			DateTime now = DateTime.Now;
			DateTime dt2 = new DateTime ( now.Year , now.Month , now.Day );
			// Only calendar dates are compared, so the allowance resets at the first call on a
			// later day.
			if ( ( dt2 - dt1 ).Days > 0 )
			{
				PlayerPrefs.SetString ( DateKey , dt2.ToString ( ) );
				PlayerPrefs.SetFloat ( EarnKey , CurrConfig.maxEarn );
			}
			return PlayerPrefs.GetFloat ( EarnKey , CurrConfig.maxEarn );
		}

		private float Earn ( float earnRemain , float earn )
		{
			// Pays the smaller of the two values and stores the remainder, floored at 0.
			float ret = earnRemain > earn ? earn : earnRemain;
			PlayerPrefs.SetFloat ( EarnKey , Mathf.Max ( 0 , earnRemain - earn ) );
			return ret;
		}
	}
}
