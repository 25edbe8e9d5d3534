/*
 * Handles the ball lifecycle of the merge game: pooled spawning, merging two equal balls into the
 * next ball from the merge table, scoring, effects and teardown. OnAwake builds the pools, the
 * live-ball list and the state machine. Start gives the camera a render texture and places the
 * four edge colliders around its view. StartGame fires GameStart, whose enter handler prewarms
 * pools and hangs the first player ball. Every live ball is tracked in _inGameBalls, which
 * SpawnBall and UnSpawnBall keep in step with CurrMaxSize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MiniGame
{
	public partial class MiniGameCore
	{
		//扩展接口
		public IMiniGameExtension Extension { get; set; }

		protected override void OnAwake ( )
		{
			InitRunState ( );
			_ballPool     = new DictList < BallPool > ( 16 );
			_inGameBalls  = new List < MiniGameBall > ( 256 );
			_blowFxPool   = new DictList < FxPool > ( 8 );
			_gameState    = new SimpleState ( 3 );
			_gameState.RegisterEnums < GameState > ( this );
		}

		public Config     CurrConfig { get; set; }

		public void SetConfig ( int id )
		{
			// With no matching id, the error is logged and the first config is used, so an empty
			// configs array throws here.
			CurrConfig = configs.FirstOrDefault ( c => c.id == id );
			if ( CurrConfig == null )
			{
				Dbg.ErrorT( this , "MiniGameConfigNotFound: " + id ); 
				CurrConfig = configs [ 0 ];
			}
		}

		public void ClickClose ( ) => Extension?.OnClickClose ( );
		public void ClickIntro  ( ) => Extension?.OnClickIntro ( );

		public Camera         gameCamera;
		public BoxCollider2D  edgeLeft;
		public BoxCollider2D  edgeRight;
		public BoxCollider2D  edgeTop;
		public BoxCollider2D  edgeBottom;

		public Vector2 WorldSize { get; private set; }

		/// <summary>
		/// Derives the visible world rectangle from the orthographic camera: height is twice
		/// orthographicSize and width is aspect times height. For example, size 5 on a 720x1280
		/// texture gives 10 by 5.625, so the side walls sit at x = ±2.8125 and the top and bottom
		/// at y = ±5.
		/// </summary>
		private void BuildWorld ( )
		{
			RenderTexture rTexture = gameCamera.activeTexture;
			gameCamera.aspect =  rTexture.width / ( float ) rTexture.height;
			gameCamera.ResetAspect ( );
			float height = gameCamera.orthographicSize * 2;
			float width  = gameCamera.aspect * height;
			edgeLeft.transform.position   = new Vector3 ( -width / 2 , 0 );
			edgeRight.transform.position  = new Vector3 ( width  / 2 , 0 );
			edgeTop.transform.position    = new Vector3 ( 0          , height / 2 );
			edgeBottom.transform.position = new Vector3 ( 0          , -height / 2 );
			WorldSize = new Vector2 ( width , height );
			// The input controller needs the same size to map clicks to world positions.
			Singleton < MiniGameInputController >.instance.WorldSize = WorldSize;
		}

		/// <summary>
		/// The game draws into a texture sized by the UI screen, and that texture is shown on the
		/// UI rather than on the display directly.
		/// </summary>
		private void SetupRenderTexture ( )
		{
			Vector2              size       = Singleton < MiniGameUI >.instance.SetupScreen ( );
			RenderTexture        renderTarget         = new RenderTexture ( ( int ) size.x , ( int ) size.y , 0 , RenderTextureFormat.Default );
			gameCamera.targetTexture = renderTarget;
			Singleton < MiniGameUI >.instance.screen.texture = renderTarget;
		}

		private void Start ( )
		{
			// Must run before BuildWorld, which reads the camera's active texture to get the
			// aspect ratio.
			SetupRenderTexture ( );
			BuildWorld ( );
			if ( startOnPlay ) StartGame ( );
		}

		public void StartGame ( )
		{
			SetGameState ( GameState.GameStart );
		}

		private void Update ( )
		{
			OnUpdate ( Time.deltaTime );
		}

		//==============The balls============================

		public MiniGameBall[] balls;
		public MergeMethod[]  methods;

		private MiniGameBall FindProtoBall ( int id )
		{
			// Returns the first prefab with this id, or null when none matches.
			foreach ( var b in balls )
			{
				if ( b.id == id ) return b;
			}
			return null;
		}

		//==============On game start fxs============================
		public Transform[ ] blowFxPrefab;

		private void PrewarmFxs ( int count = 2 )
		{
			foreach ( Transform o in blowFxPrefab )
			{
				// Each pool is keyed by the hash of its prefab's name, and PlayBlowFx looks pools
				// up by hashing a ball's fxColor, so a color finds a pool when it matches a prefab
				// name.
				var pool = new FxPool ( o , count * 2 ) { DictKey = o.name.GetHashCode ( ) };
				// Spawning and then recycling the instances fills the pool before play starts.
				for ( int i = 0 ; i < count ; i++ ) pool.Spawn ( );
				pool.RecycleAll ( );
				_blowFxPool.Add ( pool );
			}
		}

		private void PrewarmBalls ( int count = 8 )
		{
			foreach ( MiniGameBall p in balls )
			{
				// Keyed by ball id, which SpawnBall and UnSpawnBall use to find the pool.
				var pool = new BallPool ( p , count * 2 ) { DictKey = p.id };
				for ( int i = 0 ; i < count ; i++ ) pool.Spawn ( );
				pool.RecycleAll ( );
				_ballPool.Add ( pool );
			}
		}

		private MiniGameBall SpawnBallRangeRandom ( int min , int max )
		{
			// Picks a random prefab whose size lies in [min, max]; SpawnBallSmart always passes 0
			// as min.
			MiniGameBall ball = balls.Where ( b => b.size >= min && b.size <= max ).ToArray ( ).Random ( );
			return SpawnBall ( ball , spawnPoint.position );
		}

		private MiniGameBall SpawnBall ( MiniGameBall ball , Vector2 pos )
		{
			// Returns null when no pool exists for the id, which is the case after ClearGame until
			// the next prewarm.
			BallPool pool = _ballPool.Find ( ball.id );
			if ( pool != null )
			{
				MiniGameBall b = pool.Spawn ( pos );
				_inGameBalls.Add ( b );
				UpdateCurrMaxSize ( );
				return b;
			}
			return null;
		}

		public void UnSpawnBall ( MiniGameBall ball )
		{
			// A ball whose pool is gone is destroyed instead of recycled; either way it leaves the
			// live list and the max size is recomputed.
			BallPool pool = _ballPool.Find ( ball.id );
			if ( pool != null )
				pool.Recycle ( ball );
			else Object.Destroy ( ball.gameObject );
			_inGameBalls.Remove ( ball );
			UpdateCurrMaxSize ( );
		}

		public int GetMergeResult ( MiniGameBall ball1 , MiniGameBall ball2 )
		{
			// Only balls with the same id merge. The first rule with a matching sourceId gives the
			// result: two id-3 balls with a rule {3 → 4} return 4. A result of -1 means no merge.
			if ( ball1.id != ball2.id ) return -1;
			foreach ( var m in methods )
			{
				if ( m.sourceId == ball1.id ) return m.resultId;
			}
			return -1;
		}

		private void OnUpdate ( float deltaTime )
		{
			_gameState.Update ( deltaTime );
		}

		private void OnGameStartEnter ( )
		{
			// Gives the start state a very short length, so it moves on to GameRun almost at once.
			_gameState.current.length = 0.01f;
			ResetDeadline ( );
			// Pools are rebuilt on every start because ClearGame empties them when a round ends.
			PrewarmFxs ( 2 );
			PrewarmBalls ( 8 );
			SpawnPlayerBall ( );
		}

		private void OnGameStartComplete ( )
		{
			SetGameState ( GameState.GameRun );
		}

		private void ResetDeadline ( )
		{
			deadline.gameObject.SetActive ( true );
			StopFadeDeadline ( );
		}

		private void UpdateBalls ( float deltaTime )
		{
			//固体小球
			foreach ( MiniGameBall g in _inGameBalls.ToArray ( ) ) g.OnUpdate ( deltaTime );
		}

		/// <summary>
		/// Merges ball with the first other ball that is within dist, can be attracted and has a
		/// merge result. Breaking right after the merge starts keeps this foreach valid when
		/// mergeSpeed &lt;= 0, because in that case the list changes immediately.
		/// </summary>
		public void MagnetBalls ( MiniGameBall ball, float dist )
		{
			foreach ( var b in _inGameBalls )
			{
				if ( b != ball && b.CanMagnet ( ) && Vector2.Distance ( ball.transform.position , b.transform.position ) <= dist )
				{
					if ( GetMergeResult ( ball , b ) != -1 )
					{
						TryMergeBalls ( ball , b );
						break;
					}
				}
			}
		}

		public bool TryMergeBalls ( MiniGameBall ball1 , MiniGameBall ball2 )
		{
			// Returns false when the ids differ, when no rule matches, or when no prefab carries
			// the result id.
			var value = GetMergeResult ( ball1 , ball2 );
			if ( value != -1 )
			{
				Vector2       centerPos = GetMergeCenter ( ball1 , ball2 );
				MiniGameBall b = FindProtoBall ( value );
				if ( b )
				{
					StartMergeBalls ( ball1 , ball2 , b , centerPos );
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The merge happens at the lower of the two balls; when both have the same y it is ball1's
		/// position.
		/// </summary>
		private Vector2 GetMergeCenter ( MiniGameBall ball1 , MiniGameBall ball2 )
		{
			Vector3 p1 = ball1.transform.position;
			Vector3 p2 = ball2.transform.position;
			if ( p1.y > p2.y ) return p2;
			return p1;
		}

		/// <summary>
		/// Length of the merge tween in seconds; a value of zero or less merges at once.
		/// </summary>
		public float mergeSpeed;

		IEnumerator BallsMergeMove ( MiniGameBall ball1 , MiniGameBall ball2 , MiniGameBall rBall , Vector2 centerPos )
		{
			var a = ball1.Rigidbody2D;
			var b = ball2.Rigidbody2D;
			// Colliders are turned off so the two converging balls don't push each other or other
			// balls.
			ball1.EnableCollider2D ( false );
			ball2.EnableCollider2D ( false );
			var t1 = a.transform.DOMove ( centerPos , mergeSpeed ).SetEase ( Ease.InFlash );
			var t2 = b.transform.DOMove ( centerPos , mergeSpeed ).SetEase ( Ease.InFlash );
			float time = mergeSpeed;
			// Waits out the duration with frame time instead of waiting for the tweens to finish.
			while ( time > 0 )
			{
				time -= Time.deltaTime;
				yield return null;
			}
			// Unity's null check skips completion if either ball object was destroyed during the
			// move.
			if ( ball1 && ball2 )
			{
				t1.Kill ( );
				t2.Kill ( );
				ball1.EnableCollider2D ( true );
				ball2.EnableCollider2D ( true );
				OnMergeCompleted ( ball1 , ball2 , rBall , centerPos );
			}
		}

		private void StartMergeBalls ( MiniGameBall ball1 , MiniGameBall ball2 , MiniGameBall rBall , Vector2 centerPos )
		{
			ball1.StartMerge ( );
			ball2.StartMerge ( );
			if ( mergeSpeed <= 0 )
			{
				OnMergeCompleted ( ball1 , ball2 , rBall , centerPos );
				return;
			}
			StartCoroutine ( BallsMergeMove ( ball1 , ball2 , rBall , centerPos ) );
		}

		private void OnMergeCompleted ( MiniGameBall ball1 , MiniGameBall ball2 , MiniGameBall rBallPrefab , Vector2 centerPos )
		{
			ball1.CompleteMerge ( );
			ball2.CompleteMerge ( );
			// Order matters: the effect is sized by the result ball, the sources are recycled, and
			// then the result spawns at the merge point.
			PlayBlowFx ( rBallPrefab.fxColor , centerPos , rBallPrefab.Radius );
			UnSpawnBall ( ball1 );
			UnSpawnBall ( ball2 );
			var ball = SpawnBall ( rBallPrefab , centerPos );
			ball.SpawnToFall ( );
			// The score grows by the result ball's size, so merging into a size-20 ball adds 20.
			RunData.score.Value += rBallPrefab.size;
			Singleton < MiniGameSound >.instance.PlayFx ( "merge" );
		}

		//==================Clear======================
		private void ClearGame ( )
		{
			// Destroys every pooled object and empties all collections; the next GameStart
			// prewarms new pools.
			foreach ( var pool in _ballPool ) pool.DestroyAll ( );
			foreach ( var pool in _blowFxPool ) pool.DestroyAll ( );
			_ballPool.Clear ( );
			_blowFxPool.Clear ( );
			_inGameBalls.Clear ( );
		}

		public void CloseGame ( )
		{
			// Makes repeated close calls do nothing.
			if ( IsGameState ( GameState.GameClose ) ) return;
			Singleton < MiniGameUI >.instance.Close ( );
			SetGameState ( GameState.GameClose );
			ClearGame ( );
			Extension?.OnCallDestroy();
		}

		/// <summary>
		/// A restart is only accepted from the end screen state.
		/// </summary>
		public void RestartGame ( ) { if ( IsGameState ( GameState.GameEnd ) ) SetGameState ( GameState.GameStart ); }

		//===========Fx===============

		public void PlayBlowFx ( string color , Vector2 pos , float radius )
		{
			// Returns silently when no effect pool matches the color.
			FxPool pool = _blowFxPool.Find ( color.GetHashCode ( ) );
			if ( pool == null ) return;
			// Scales the effect relative to a 0.3 radius, so a radius of 0.6 doubles it. The same
			// scale is set on the root and on each direct child.
			Vector3    scale = Vector3.one * radius / 0.3f;
			Transform t     = pool.Spawn ( pos );
			Transform tr    = t.transform;
			tr.localScale = scale;
			foreach ( Transform it in tr ) it.localScale = scale;
			t.rotation = Quaternion.Euler ( 0 , 0 , UnityEngine.Random.Range ( 0f , 360 ) );
		}

		//====================State====================

		private bool IsGameState ( GameState state ) => _gameState.IsState ( ( int ) state );

		private void SetGameState ( GameState state ) => _gameState.FireState ( ( int ) state );
	}
}
