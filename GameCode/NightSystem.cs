/*
 * Drives a global shader light intensity between a day level and a night level from the game
 * clock. StartSystem registers hourly and fixed-hour callbacks with TimeSystem, and each callback
 * ends in UpdateLightByTime, which classifies the current hour and passes the result to SetMoment.
 * SetMoment runs a coroutine that steps _lightIntensity toward the target and then notifies every
 * registered ILighter. _moment and _lightIntensity are the shared state, and the first update
 * passes init so the opening change is instant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using UniRx;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace GameCode
{
    public class NightSystem :GameSystem<NightSystem>
    {
        public const int Daytime = 1;
        public const int Night = 2;
        
        public float daytimeIntensity = 1f;
        public float nightIntensity = 0.3f;
        public float speed = 0.8f;
        public int nightStartHour = 18;
        public int nightEndHour = 6;
        
        private static readonly int LightIntensity = Shader.PropertyToID("_LightIntensity");
        /// <summary>
        /// Last value written to the shader, so an interrupted fade resumes from where it stopped
        /// rather than from a fixed level.
        /// </summary>
        private float _lightIntensity = 1f;
        /// <summary>
        /// The initial capacity of 64 doubles as the soft limit checked in RegisterLight.
        /// </summary>
        private readonly List<ILighter> _lighters = new List<ILighter>(64);

        public void StartSystem()
        {
            SetShaderIntensity(_lightIntensity);
            ClassSingleton<TimeSystem>.instance.AddEveryEvent(TimeType.Hour,new TimeAction()
            {
                action = UpdateLightByTime,
                target = this
            });
            ClassSingleton<TimeSystem>.instance.AddTimeEvent(new TimeAction()
            {
                title= "黑夜开始",
                timeId = Tools.ToTimeId(new TimeSpan(nightStartHour,0,0)),
                action = UpdateLightByTime,
            });
            ClassSingleton<TimeSystem>.instance.AddTimeEvent(new TimeAction()
            {
                title="黑夜结束",
                timeId = Tools.ToTimeId(new TimeSpan(nightEndHour,0,0)),
                action = UpdateLightByTime,
                target = this,
            });
            // With init true the step is float.MaxValue, so MoveTowards reaches the target on the
            // first frame.
            UpdateLightByTime(true);
        }

        public bool AtNight => _moment == Night;
        /// <summary>
        /// Starts at 0, which matches neither Daytime nor Night, so the first SetMoment always
        /// starts a change.
        /// </summary>
        private int _moment;

        /// <summary>
        /// The or-test treats the night range as wrapping past midnight: with 18 and 6, hours 20
        /// and 3 are night and hour 12 is day.
        /// </summary>
        private bool InNightRange(int hour) => hour>= nightStartHour ||  hour<nightEndHour;
        
        public void UpdateLightByTime()
        {
            UpdateLightByTime(false);
        }
        private void UpdateLightByTime(bool init)
        {
            var nowTimeSpan = ClassSingleton<TimeSystem>.instance.Now;
            if (InNightRange(nowTimeSpan.Hours))
            {
                SetMoment(Night,init);
            }
            else
            {
                SetMoment(Daytime,init);
            }
        }

        private IDisposable _lightChanger;
        private void SetMoment(int moment,bool init=false)
        {
            // Hourly callbacks usually hit this early return, so they don't restart a fade that is
            // already under way.
            if(_moment == moment) return;
            // Stops the previous fade so two coroutines never write the intensity at once.
            _lightChanger?.Dispose();
            _lightChanger =  Observable.FromCoroutine(()=>LightChanging(moment,init?float.MaxValue:speed)).Subscribe();
            _moment = moment;
        }

        private IEnumerator LightChanging(int moment,float delta)
        {
            var intensity = moment == Daytime ? daytimeIntensity : nightIntensity;
            // The exact comparison terminates because MoveTowards returns the target itself once
            // it is within one step.
            while (_lightIntensity != intensity)
            {
                // Example: speed 0.8 and deltaTime 0.02 give 0.016 per frame, so going from 1 to
                // 0.3 takes 0.7/0.8 = 0.875 s, about 44 frames.
                SetShaderIntensity(Mathf.MoveTowards(_lightIntensity,intensity, delta*Time.deltaTime));
                yield return null;
            }
            // Lighters are notified only after a fade completes, and a disposed fade never reaches
            // this call.
            OnLightChangeDone();
        }
        private void SetShaderIntensity(float intensity)
        {
            _lightIntensity = intensity;
            Shader.SetGlobalFloat(LightIntensity,intensity);
        }

        public void RegisterLight(ILighter lighter)
        {
            if (!_lighters.Contains(lighter))
            {
                // Going over the capacity only logs an error, and the lighter is still added as
                // the list grows.
                if (_lighters.Count >= _lighters.Capacity)
                {
                    Dbg.ErrorT(this, "灯光超出上限");
                }
                _lighters.Add(lighter);
            }
        }

        public void UnRegisterLight(ILighter lighter)
        {
            _lighters.Remove(lighter);
        }

        private void OnLightChangeDone()
        {
            foreach (var lighter in _lighters)
            {
                lighter.LightChanging();
            }
        }
        
    }
}
