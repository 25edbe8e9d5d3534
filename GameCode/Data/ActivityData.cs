/*
 * Tracks a weekly activity by checking cumulative earnings in a reactive property against the
 * configured goal ladder. Each reached goal is recorded once in the saved goal list and announced
 * through OnGoal. Init must run first: it sets the config that CurrGoal and CurrReward read, and
 * it subscribes OnTotalEarn, which moves currGoalIndex forward until it becomes -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using UniRx;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    public class ActivityData
    {
        
        [Serializable]
        [ES3Serializable]
        public class ActivityGoal
        {
            public int index;
            public double goal;
            public ActivityGoalStatus status;
        }

        public enum ActivityGoalStatus
        {
            Begin,
            Ripe,
            End
        }

        [NonSerialized]
        public ConfigActivity.Data config;

        [NonSerialized]
        public DoubleReactiveProperty totalEarn = new DoubleReactiveProperty();

        [NonSerialized]
        public int currGoalIndex;
        [ES3Serializable]
        public int week = -1;

        public List<ActivityGoal> goals = new List<ActivityGoal>();
        public double CurrGoal => config.GetGoalOfIndex(currGoalIndex).Item1;
        public PlayerItem CurrReward => config.GetGoalOfIndex(currGoalIndex).Item2;
        public event Action<ActivityData> OnGoal;
        public bool NewWeek { get; set; }

        public bool IsValid()
        {
            return config != null;
        }
        
        public void Init(ConfigActivity.Data c, double earn)
        {
            config = c;
            totalEarn.Value = earn;
            currGoalIndex = config.GetCurrGoalIndex(earn);
            // Subscribing replays the current value, so goals already met by the starting earnings
            // are handled here, and OnGoal is cleared only afterwards.
            totalEarn.Subscribe(OnTotalEarn);
            OnGoal = null;
        }

        
        /// <summary>
        /// Recurses after each goal so that one large earning passes several goals. With goals 100
        /// and 200 and earn 250, both goals are recorded before the index reaches -1 or a goal
        /// above 250.
        /// </summary>
        public void OnTotalEarn(double earn)
        {
            if (currGoalIndex != -1 && earn >= CurrGoal)
            {
                OnTouchGoal(earn);
                HotelData.Data.Save(true);
                OnTotalEarn(earn);
            }
        }

        private void OnTouchGoal(double earn)
        {
            if (goals.FirstOrDefault(g =>g.index == currGoalIndex) == null)
            {
                goals.Add(new ActivityGoal
                {
                    index = currGoalIndex, 
                    goal = CurrGoal, 
                    status = ActivityGoalStatus.Ripe
                });
                OnGoal?.Invoke(this);
            }

            int lastGoalIndex = currGoalIndex;
            // If the config maps the reached goal's own value back to the same index, there is no
            // next goal and tracking stops.
            currGoalIndex = config.GetCurrGoalIndex(CurrGoal);
            if (lastGoalIndex == currGoalIndex)
            {
                currGoalIndex = -1;
            }
        }
    }
}
