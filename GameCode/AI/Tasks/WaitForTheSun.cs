/*
 * Keeps a guest waiting through the night. OnStart converts the configured sleep and get-up times
 * to seconds. OnUpdate succeeds on a rate-limited check that finds the game clock outside the
 * night span.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Config;
using Core;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskDescription("等待天亮")]
    [TaskCategory("AI/Guest")]
    public class WaitForTheSun : Action
    {
        public DeltaTimeCd checkRate;

        int _sleepTime;
        int _getUpTime;

        public override void OnStart()
        {
            _sleepTime = Tools.ToSeconds(ConfigGame.Config.sleepTime);
            _getUpTime = Tools.ToSeconds(ConfigGame.Config.getUpTime);
        }

        public override TaskStatus OnUpdate()
        {
            // Because of the short-circuit &&, IsSunrise is evaluated only on ticks where
            // checkRate.Update returns true.
            if (checkRate.Update(UnityEngine.Time.deltaTime) && IsSunrise())
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }

        bool IsSunrise()
        {
            var sec = TimeSystem.seconds;
            // True at or after the get-up second, or before the sleep second; any other clock
            // value keeps the task Running.
            return sec >= _getUpTime || sec < _sleepTime;
        }
    }
}
