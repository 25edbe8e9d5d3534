/*
 * Grows a harvestable amount in RoundTimes equal steps across TotalTime and lets the player reap
 * it. Init sets the totals and builds the step timer. OnUpdate advances that timer and, on each
 * step, shows the gain reachable so far. OnHarvestReap pays out that gain, subtracts it from the
 * remaining total, resets the steps and may refill the total through Loop. Init or SetRoundTimes
 * must run before OnUpdate or ResetHarvest, because _harvestTime is only created there.
 */
using System;
using System.Linq;
using Core;
using UnityEngine;
using TMPro;
using Object = UnityEngine.Object;

namespace GameCode.UI
{
    public class Harvester : MonoBehaviour
    {
        public TextMeshProUGUI number;
        public Transform fxPoint;
        public Animator animator;

        public bool useGameDeltaTime = true;
        private Core.DeltaTimeCd _harvestTime;
        public bool fullStop;
        public int minHarvestTimes = 1;
        public int loopTimes;
        private int _loopTimer;
        public float TotalGains { get; private set; }
        public float MaxGains { get; private set; }
        /// <summary>
        /// The gain is a fraction of what remains, not of MaxGains. With TotalGains 100, RoundTimes
        /// 4 and 3 steps done it is 75; after that reap TotalGains is 25, so four more steps give
        /// 25.
        /// </summary>
        public float GetHarvestGains => Mathf.Min(TotalGains, HarvestTimesCounter * (1f / RoundTimes) * TotalGains);
        public float LastHarvestGains { get; private set; }
        public float TotalTime { get; set; }
        public int RoundTimes { get; set; }
        private int HarvestTimesCounter { get; set; }

        public event Action<Harvester> OnHarvest;

        public void SetRoundTimes(int times)
        {
            RoundTimes = times;
            // Each step lasts TotalTime / times seconds. For example, 60 s and 4 rounds make 15 s
            // steps.
            _harvestTime = new DeltaTimeCd(TotalTime / times);
            
            float cd = useGameDeltaTime ? _harvestTime.cd.ToRealTime() : _harvestTime.cd;
            // One animation loop is stretched to match one step. A 1.5 s clip with a 15 s step
            // gives speed 0.1, and the step is converted to real time first when game delta time
            // drives the timer.
            animator.speed = animator.runtimeAnimatorController.animationClips[0].length / cd;
        }

        public void Clear()
        {
            // Dropping every subscriber leaves only the Telecaster message to announce later
            // reaps.
            OnHarvest = null;
            ResetHarvest();
        }
        

        public void Init(float totalGain, float totalTime, int times)
        {
            MaxGains = totalGain;
            TotalGains = totalGain;
            TotalTime = totalTime;
            SetRoundTimes(times);
            gameObject.SetActive(true);
        }
        

        private bool _fulled;
        public void OnUpdate(float deltaTime)
        {
            // A zero total time, as after Stop, pauses all growth.
            if (TotalTime <= 0)
            {
                return;
            }
            
            if (fullStop && _fulled)
            {
                return;
            }
            if (useGameDeltaTime)
            {
                // The deltaTime argument is ignored in this mode and replaced by the game time
                // system's delta.
                deltaTime = TimeSystem.deltaTime;
            }
            if (_harvestTime.Update(deltaTime))
            {
                // The counter is capped at RoundTimes, so steps past a full field add nothing
                // unless fullStop is set, in which case updates stop entirely.
                HarvestTimesCounter = Mathf.Min(RoundTimes, HarvestTimesCounter + 1);
                SetCurrHarvestNumberText(GetHarvestGains);
                // The full flag is set once all RoundTimes steps have completed, so with fullStop
                // growth halts when full.
                _fulled = HarvestTimesCounter >= RoundTimes;
            }
            RipeningUIEffect(_harvestTime.Percent);
        }

        private void SetCurrHarvestNumberText(float gains)
        {
            number.text = UITool.ToCurrencyString(gains);
        }

        private void RipeningUIEffect(float percent)
        {
        }

        public void ResetHarvest()
        {
            LastHarvestGains = 0;
            
            HarvestTimesCounter = 0;
            _harvestTime.Reset();
            RipeningUIEffect(0f);
            SetCurrHarvestNumberText(0f);
            _fulled = false;
        }

        public void Stop()
        {
            ResetHarvest();
            MaxGains = 0f;
            TotalGains = 0f;
            TotalTime = 0f;
            SetRoundTimes(0);
            gameObject.SetActive(false);
        }

        public void OnHarvestReap()
        {
            // Nothing is paid out when the total is exhausted or too few steps have grown since
            // the last reap.
            if (TotalGains <= 0 )
            {
                return;
            }

            if (HarvestTimesCounter < minHarvestTimes)
            {
                return;
            }

            LastHarvestGains = GetHarvestGains;
            // The result is floored at 0, so Loop can tell an emptied field from one that still
            // holds gains.
            TotalGains = Mathf.Max(0, TotalGains - LastHarvestGains);
            OnHarvest?.Invoke(this);
            ClassSingleton<Telecaster>.instance.SendT(this);
            SetCurrHarvestNumberText(0f);
            HarvestTimesCounter = 0;
            _fulled = false;
            LastHarvestGains = 0;

            ClassSingleton<PoolManager>.instance.SpawnFxs("bloom01", fxPoint.position);

            Loop();
        }

        /// <summary>
        /// loopTimes 0 never refills, a negative value refills without limit, and a positive value
        /// allows that many refills. A refill happens only when a reap has emptied TotalGains,
        /// restoring it to MaxGains. _loopTimer is not reset by Clear, ResetHarvest or Stop.
        /// </summary>
        private void Loop()
        {
            if (loopTimes == 0)
            {
                return;
            }
            
            if (loopTimes > 0 && _loopTimer >= loopTimes)
            {
                return;
            }
            if (TotalGains <= 0)
            {
                TotalGains = MaxGains;
                _loopTimer++;
            }
        }
    }
}
