/*
 * Runs timed actors alongside a SimpleState. Each BladeRunner wraps one IStateRunner with its own
 * timer and start/stop phase, and RunnerState keeps the runners in an object pool. StartActor
 * restarts an actor that is already running or spawns a runner for it. It then either fires the
 * actor's state or, if that state is already current, resizes the current state's length to the
 * longest active actor on it. CanState and CanActor gate new work by state id order, exclusive
 * windows and two-way compatibility, and each state change is passed to every active runner.
 */
using System;
using UnityEngine;

namespace Core
{
    public class BladeRunner : IPoolObject,IPoolReset
    {
        public enum BladePhase : byte
        {
            Start,
            Stop
        }

        public float       timer;
        public BladePhase  phase;
        public IStateRunner actor;

        /// <summary>
        /// An actor counts as alive only while it is set and its component evaluates as true, so
        /// Update ends the runner once that component is gone.
        /// </summary>
        public bool alive => actor != null && actor.component;

        /// <summary>
        /// True while the exclusive window covers the rest of the run. For example, with stateTime
        /// 2 and exclusiveTime 0.5, timeLeft is 2 - timer, so the runner becomes exclusive once
        /// timer reaches 1.5.
        /// </summary>
        public bool InAtomic()
        {
            var exclusiveTime = actor.exclusiveTime;
            return exclusiveTime > 0 && 
                   exclusiveTime <= actor.stateTime &&
                   exclusiveTime >= timeLeft;
        }

        public BladeRunner()
        {

        }
        public BladeRunner(IStateRunner actor)
        {
            phase       = BladePhase.Start;
            timer       = 0;
            this.actor  = actor;
        }

        public void OnState(int value)
        {
            if (alive)
                actor.OnState(value);
        }

        public float timeLeft => actor.stateTime - timer;
        
        private void FinishStatement()
        {
            // A timer of -1 together with the Stop phase marks the runner finished, so IsActive
            // reports false from then on.
            timer = -1;
            phase = BladePhase.Stop;
        }
    
        /// <summary>
        /// Only sets the actor and calls OnEnter, leaving timer and phase as they are.
        /// </summary>
        public void StartActor(IStateRunner actor)
        {
            this.actor = actor;
            this.actor.OnEnter();
        }
        
        public void Restart()
        {
            if (IsActive())
            {
                timer = 0;
                actor.OnEnter();
            }
        }
        
        public void Quit()
        {
            if (IsActive())
            {
                actor.OnExit();
                actor = null;
                FinishStatement();
            }
        }
        
        /// <summary>
        /// Returns true when the runner can be recycled: it has stopped, its actor is gone, or the
        /// timer has passed stateTime. OnExecute receives the timer before this frame's delta is
        /// added, and the check is strictly greater-than. With stateTime 1, the actor executes at
        /// timer 1 and exits on a later call. A negative stateTime exits on the first call, after
        /// one OnExecute.
        /// </summary>
        public bool Update()
        {
            if (phase == BladePhase.Stop)
                return true;

            if (!alive)
                return true;
            
            actor.OnExecute(timer);

            if (timer > actor.stateTime)
            {
                actor.OnExit();
                actor = null;
                FinishStatement();
                return true;
            }
            timer += Time.deltaTime;
            return false;
        }

        /// <summary>
        /// Both sides must accept each other, so a one-sided accept fails.
        /// </summary>
        public bool Compatible(IStateRunner other)
        {
            return other.Compatible(actor) && actor.Compatible(other);
        }

        public void PoolReset(bool init, int index)
        {
            timer = 0;
            phase = BladePhase.Start;
        }

        public bool IsActive()
        {
            return phase == BladePhase.Start && alive;
        }
        /// <summary>
        /// Passing true resets the timer and phase the same way the pool does. Passing false marks
        /// the runner finished without calling OnExit or releasing the actor.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value)
                PoolReset(true, 0);
            else
            {
                FinishStatement();
            }
            
        }
    }
    
    public class RunnerState : SimpleState
    {
        public ObjectPool<BladeRunner> runners;

        public RunnerState(int count):base(count)
        {
            runners = new ObjectPool<BladeRunner>(count);
        }

        /// <summary>
        /// A running actor is restarted in place rather than given a second runner. The restart
        /// flag takes effect only when the actor's state is already current, where it zeroes the
        /// current state's timer before the length is recomputed.
        /// </summary>
        public void StartActor(IStateRunner actor, bool restart = false)
        {
            var stateEntry = FindActor(actor);
            if(stateEntry != null)
                stateEntry.Restart();
            else
                AddActor(actor);
            if(!IsState(actor.state))
            {
                ActorStating(actor,restart);
            }
            else
                UpdateStateTime(restart);
        }
    
        /// <summary>
        /// Every active actor hears about the newcomer through OnActor before the newcomer's own
        /// OnEnter runs.
        /// </summary>
        public void AddActor(IStateRunner actor)
        {
            var count = runners.Count;
            for (var i = 0; i < count; i++)
            {
                var blade = runners[i];
                if (blade.IsActive())
                    blade.actor.OnActor(actor);
            }
            runners.Spawn().StartActor(actor);
        }

        /// <summary>
        /// Stateless actors run without touching the state machine, and false tells the caller no
        /// state was fired.
        /// </summary>
        public bool ActorStating(IStateRunner actor, bool restart = false)
        {
            if (!actor.Stateless())
            {
                FireState(actor.state);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recomputes the length from the active actors on the current state, so the state lasts as
        /// long as its longest actor.
        /// </summary>
        private void UpdateStateTime(bool reset = false)
        {
            if (reset)
            {
                current.timer = 0;
            }
            current.length = MaxActorTime();
        }

        /// <summary>
        /// Acts only when the actor's state is current, and returns false otherwise so callers know
        /// nothing changed.
        /// </summary>
        public bool OnActorTimeChange(IStateRunner actor, bool reset = false)
        {
            if (IsState(actor.state))
            {
                if (reset)
                {
                    BladeRunner actorBlade = FindActor(actor);
                    if (actorBlade != null)
                        actorBlade.timer = 0;
                }
                UpdateStateTime(reset);
                return true;
            }
            return false;
        }
    
        public bool TryFindActor(IStateRunner actor, out BladeRunner blade)
        {
            blade = FindActor(actor);
            return blade != null;
        }    
        
        public BladeRunner FindActor(IStateRunner actor)
        {
            var count = runners.Count;
            for (var i = 0; i < count; i++)
            {
                var bladeRunner = runners[i];
                if (bladeRunner.IsActive() && bladeRunner.actor == actor)
                    return bladeRunner;
            }
            return null;
        }

        public void KickActor(IStateRunner actor)
        {
            var blade = FindActor(actor);
            blade?.Quit();
        }

        public void BreakActors()
        {
            var count = runners.Count;
            for (var i = 0; i < count; i++)
            {
                var bladeRunner = runners[i];
                if (bladeRunner.IsActive())
                    bladeRunner.actor.OnBreak();
            }
        }
        /// <summary>
        /// An exception from one runner is logged and that runner is recycled, and the loop goes on
        /// with the rest.
        /// </summary>
        private void BladeRunnerUpdate()
        {
            var count = runners.Count;
            for (var i = 0; i < count; i++)
            {
                bool update;
                var runner = runners[i];
                try
                {
                    update = runner.Update();
                }
                catch ( Exception e )
                {
                    update = true;
                    Debug.LogError(e.Message);
                }
                if (update)
                    runners.Recycle(runner);
            }
        }

        /// <summary>
        /// States for which IsPersist holds keep their length. Other states are extended, so a
        /// length of 2 plus 0.5 gives 2.5.
        /// </summary>
        public void AddStateTime(float time)
        {
            if(!IsPersist())
                current.length += time;
        }

        public void AddStateTime(int type,float time)
        {
            if(IsState(type))
                AddStateTime(time);
        }
        /// <summary>
        /// Refuses the actor if it is incompatible with the current state id, if any active runner
        /// is inside its exclusive window, or if it and any active actor do not accept each other.
        /// </summary>
        public bool CanActor(IStateRunner actor)
        {
            if (!actor.Compatible(CurrId))
                return false;
            var count = runners.Count;
            for (var i = 0; i < count; i++)
            {
                var blade = runners[i];
                if (blade.IsActive())
                {
                    if (blade.InAtomic()) return false;
                    if (!blade.Compatible(actor)) return false;
                }
            }
            return true;
        }
    
        public bool TryState(int value)
        {
            if(CanState(value))
            {
                FireState(value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// When IsDefault holds, any id is accepted. Otherwise nothing passes during an exclusive
        /// window, and a new id must be at least the current one: with current id 3, a request for
        /// 2 fails while 3 or 5 passes.
        /// </summary>
        public bool CanState(int other)
        {
            if (IsDefault()) return true;
            if (InAtomic())return false;
            return other >= current.id;
        }

        /// <summary>
        /// Stateless actors skip the id check but must still pass CanActor.
        /// </summary>
        public bool CanState(IStateRunner actor)
        {
            return (actor.Stateless() || CanState(actor.state)) && CanActor(actor);
        }

        public bool InAtomic()
        {
            var count = runners.Count;
            for (var i = 0; i < count; i++)
            {
                var blade = runners[i];
                if (blade.IsActive() && blade.InAtomic())
                    return true;
            }
            return false;
        }

        protected override void OnStateChange(int stateId)
        {
            var count = runners.Count;
            for (var i = 0; i < count; i++)
            {
                var bladeRunner = runners[i];
                if (bladeRunner.IsActive())
                    bladeRunner.OnState(stateId);
            }
        }

        /// <summary>
        /// Starts from 0 and takes the largest stateTime, so actors of 1.5 and 3 seconds give 3,
        /// and with no matching actor or only negative times the result is 0.
        /// </summary>
        private float MaxActorTime()
        {
            var second = 0f;
            var count = runners.Count;
            for (var i = 0; i < count; i++)
            {
                var bladeRunner = runners[i];
                if (bladeRunner.IsActive() && bladeRunner.actor.state == current.id)
                    second = Mathf.Max(second, bladeRunner.actor.stateTime);
            }
            return second;
        }
    }

    /// <summary>
    /// Positive stateTime means timed and negative means timeless. A state at or below zero, or a
    /// stateTime of zero, means the actor never changes state, and a positive exclusiveTime gives
    /// an exclusive window.
    /// </summary>
    public static class StateExtend
    {
        public static bool Timed(this IStateRunner actor)
        {
            return actor.stateTime > 0;
        }
        public static bool Timeless(this IStateRunner actor)
        {
            return actor.stateTime < 0;
        }
        public static bool Stateless(this IStateRunner actor)
        {
            return actor.state <= 0 || actor.stateTime == 0;
        }
        public static bool Atomic(this IStateRunner actor)
        {
            return actor.exclusiveTime > 0;
        }
    }
}
