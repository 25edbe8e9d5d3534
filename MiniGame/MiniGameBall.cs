/*
 * Drives one ball in a drop-and-merge mini-game through a small state machine: a spawned ball
 * scales in and then either hangs for dragging or falls, may slide to a drop x first, and settles
 * to Idle once it has touched something and slowed, ending as Merge, Blow or Dead. The state
 * machine advances only when an owner calls OnUpdate. Collisions report to the MiniGameCore
 * singleton, which is asked to merge two balls when both are mergeable and the hit is strong
 * enough. The core also handles magnet pull, dead-end checks, unspawning and reaping.
 */
namespace MiniGame
{
	using UnityEngine;
	using UnityEngine.EventSystems;
	using DG.Tweening;
	using UniRx;
	using Core;

	public class MiniGameBall : MonoBehaviour, IPointerClickHandler
	{
		SimpleState _ballState;
		SpriteRenderer _sprite;
		public int id;
		public int size;
		public bool reap;
		public string fxColor;
		public float magnetDist;
		public float mergeImpulse;

		public float spawnTime = 0.3f, startFallSpeed = 1f, moveSpeed = 0.1f;

		Rigidbody2D _rigidbody2D;
		CircleCollider2D _collider2D;
		bool _isHitGround;
		float _fallX;
		/// <summary>
		/// A drop x within this distance of the current x skips the Move slide and falls at once.
		/// </summary>
		float _minFallDist = 0.02f;
		bool _hasBeenDragged;

		public float Radius
		{
			get
			{
				if (_collider2D == null)
				{
					_collider2D = GetComponentInChildren<CircleCollider2D>();
				}
				return _collider2D.radius;
			}
		}
		public Rigidbody2D Rigidbody2D
		{
			get
			{
				return _rigidbody2D;
			}
		}

		void Awake()
		{
			_sprite = GetComponentInChildren<SpriteRenderer>();
			_rigidbody2D = GetComponent<Rigidbody2D>();
			_collider2D = GetComponentInChildren<CircleCollider2D>();

			_ballState = new SimpleState(8);
			_ballState.RegisterEnums<BallState>(this);

			// The Spawn entry's length follows spawnTime as set on the component, matching the
			// scale tween in OnSpawnEnter.
			_ballState.FindStateEntry((int)BallState.Spawn).length = spawnTime;
		}

		void Start()
		{
		}

		void OnEnable()
		{
			// Cleared on each enable so a re-enabled ball cannot settle to Idle in Fall from an
			// earlier contact.
			_isHitGround = false;
		}

		void OnDisable()
		{
			// Killing tweens stops Move, Spawn or Blow completion callbacks from changing state on
			// a disabled ball.
			transform.DOKill();
			_sprite.DOKill();
			_sprite.transform.DOKill();
		}

		public bool IsDraggable
		{
			get
			{
				return IsBallState(BallState.Hang);
			}
		}

		public void SetIdle()
		{
			_ballState.FireState((int)BallState.Idle);
		}

		public void SpawnToHang()
		{
			Rigidbody2D.simulated = false;
			SetBallState(BallState.Spawn);
			// nextState is set after firing Spawn because the spawn tween's completion fires it;
			// physics stays off until Hang exits.
			_ballState.nextState = _ballState.FindStateEntry((int)BallState.Hang);
		}

		public void SpawnToFall()
		{
			Rigidbody2D.simulated = true;
			SetBallState(BallState.Spawn);
			_ballState.nextState = _ballState.FindStateEntry((int)BallState.Fall);
		}

		/// <summary>
		/// mergeImpulse is compared with the squared relative speed, so 4 needs a speed of at least
		/// 2; zero or less accepts every contact.
		/// </summary>
		bool CollisionTest(Collision2D other)
		{
			if (mergeImpulse <= 0.0f)
				return true;

			if (other.relativeVelocity.sqrMagnitude >= mergeImpulse)
			{
				return true;
			}
			return false;
		}

		void OnCollisionEnter2D(Collision2D collision)
		{
			// Any contact, with a ball or not, marks the ball as having hit something before the
			// merge test.
			OnBallHit();

			if (CollisionTest(collision))
			{
				if (!CanMerge())
					return;

				var ball = collision.gameObject.GetComponent<MiniGameBall>();
				if (ball)
				{
					if (!ball.CanMerge())
						return;

					Singleton<MiniGameCore>.instance.TryMergeBalls(this, ball);
				}
			}
		}
		void OnCollisionStay2D(Collision2D collision)
		{
			// Repeating on stay lets balls that are already touching merge once both become
			// mergeable.
			OnCollisionEnter2D(collision);
		}

		void OnBallHit()
		{
			_isHitGround = true;
			Singleton<MiniGameCore>.instance.OnBallHit(this);
		}

		public void DragHorizontal(Vector2 pos)
		{
			transform.position = pos;
			_hasBeenDragged = true;
		}

		public void StartFall(float x)
		{
			// Example: at x 1.00 a drop x of 1.01 differs by 0.01, within 0.02, so it falls
			// straight; 1.5 first tweens into Move. A dragged ball always falls where it is.
			if (_hasBeenDragged || Mathf.Abs(transform.position.x - x) <= _minFallDist)
				SetBallState(BallState.Fall);
			else
			{
				_fallX = x;
				SetBallState(BallState.Move);
			}
		}

		public void StartMerge()
		{
			SetBallState(BallState.Merge);
		}

		public void CompleteMerge()
		{
		}

		public void EnableCollider2D(bool enable)
		{
			_collider2D.enabled = enable;
		}

		public void OnUpdate(float deltaTime)
		{
			_ballState.Update(deltaTime);
		}

		void OnIdleEnter()
		{
		}

		void OnIdleUpdate(float deltaTime)
		{
			MagnetNearBalls();
			if (Singleton<MiniGameCore>.instance.CheckDeadEnd(Rigidbody2D.position.y))
			{
				SetBallState(BallState.Dead);
			}
		}

		void OnHangEnter()
		{
			_hasBeenDragged = false;
		}

		void OnHangExit()
		{
			// Restores the physics that SpawnToHang switched off.
			Rigidbody2D.simulated = true;

			Singleton<MiniGameSound>.instance.PlayFx("fall");
		}

		void OnMoveEnter()
		{
			transform.DOMoveX(_fallX, moveSpeed).onComplete += () => {
				SetBallState(BallState.Fall);
			};
		}

		void OnFallEnter()
		{
			Rigidbody2D.velocity = new Vector2(0.0f, startFallSpeed);
		}

		void OnFallUpdate(float deltaTime)
		{
			if (_isHitGround)
			{
				// The threshold 0.01 on the squared speed means a speed of 0.1 or less.
				if (_rigidbody2D.velocity.sqrMagnitude <= 0.01f)
				{
					SetIdle();
				}
			}
		}

		void OnFallExit()
		{
		}

		void OnMergeEnter()
		{
			Rigidbody2D.simulated = false;
			Rigidbody2D.velocity = Vector2.zero;
		}

		void OnSpawnEnter()
		{
			var s = _sprite.transform;
			s.localScale = Vector3.zero;
			s.DOScale(1.0f, spawnTime).SetEase(Ease.OutBack).onComplete += () =>
			{
				_ballState.FireNextState();
				// Cleared so that a later Spawn does not reuse the old target.
				_ballState.nextState = null;
			};
		}

		void OnDeadEnter()
		{
			_rigidbody2D.simulated = false;
			// Infinite yoyo loops fade the sprite out and back until the tween is killed in
			// OnDisable.
			MiniGameTool.DoFade(_sprite, 0.0f, 0.5f).SetLoops(-1, LoopType.Yoyo);
		}

		void OnBlowEnter()
		{
			PlayBlowFx();
			Singleton<MiniGameSound>.instance.PlayFx("merge");
			_rigidbody2D.simulated = false;
			_sprite.transform.DOScale(2.0f, 0.1f).onComplete += () =>
			{
				// The scale is reset before unspawning so a reused ball starts at normal size.
				_sprite.transform.localScale = Vector3.one;
				Singleton<MiniGameCore>.instance.UnSpawnBall(this);
			};
        }

        public bool CanMerge()
        {
			// Spawn counts as mergeable, so a ball still scaling in can merge.
			return IsBallState(BallState.Idle) ||
				IsBallState(BallState.Fall) ||
				IsBallState(BallState.Spawn);
		}

		public bool CanMagnet()
		{
			return IsBallState(BallState.Idle);
		}

		void MagnetNearBalls()
		{
			if (magnetDist > 0.0f)
			{
				Singleton<MiniGameCore>.instance.MagnetBalls(this, magnetDist);
			}
		}

		public void PlayBlowFx()
		{
			Singleton<MiniGameCore>.instance.PlayBlowFx(fxColor, Rigidbody2D.position, Radius);
		}

		public void BlowUp()
		{
			SetBallState(BallState.Blow);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			Reap();
		}
		public bool Reap()
		{
			if (reap)
			{
				Singleton<MiniGameCore>.instance.ReapBall(this);
				return true;
			}
			return false;
		}

		bool IsBallState(BallState state)
		{
			return _ballState.IsState((int)state);
		}

		void SetBallState(BallState state)
		{
			_ballState.FireState((int)state);
		}
	}
}
