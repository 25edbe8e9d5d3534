/*
 * Tracks one weekly timed activity for the default activity map. CheckActivities reads server time
 * and the activity config for that map, then either records a pending activity in NextActivity
 * (stars still missing, or start time not reached) or makes it current through SetCurrentActivity.
 * Time events registered with TimeSystem later turn a pending activity into the current one and
 * clear the current one when it runs out. Any change to CurrActivity or NextActivity is
 * re-broadcast through ActivityUpdate, and UpdateActivity must be called each frame so the
 * countdowns advance.
 */
using System;
using System.Numerics;
using Cinemachine;
using Cinemachine.Utility;
using Config;
using Core;
using GameCode.Data;
using GameCode.UI;
using UniRx;
using DateTime = System.DateTime;

namespace GameCode
{
    public class ActivityManager : ClassGameSystem<ActivityManager>
    {
        /// <summary>
        /// Null means no activity is running; HasActivity and IsInActivity both read this value.
        /// </summary>
        public ReactiveProperty<Activity> CurrActivity { get; } = new ReactiveProperty<Activity>();
        /// <summary>
        /// Holds the upcoming activity while stars are missing or its start time is still ahead.
        /// </summary>
        public ReactiveProperty<ForwardActivity> NextActivity { get; } = new ReactiveProperty<ForwardActivity>();

        /// <summary>
        /// Created in OnAwake, and its value is always this manager, so it only serves as a change
        /// signal.
        /// </summary>
        public ReactiveProperty<ActivityManager> ActivityUpdate { get; private set; }

        public bool HasActivity => CurrActivity.Value != null;
        public bool HasNextActivity => NextActivity.Value != null;
        /// <summary>
        /// True only while the player is in the activity's own map, not merely while an activity is
        /// running.
        /// </summary>
        public bool IsInActivity => HasActivity && HotelData.HotelId == CurrActivity.Value.config.mapId;

        /// <summary>
        /// Kept so a later check, or OnDestroy, can dispose the previous star subscription before a
        /// new one is made.
        /// </summary>
        IDisposable _starSubscriber;

        protected override void OnAwake()
        {
            ActivityUpdate = new ReactiveProperty<ActivityManager>(this);
            // ReactiveProperty skips values equal to the current one, so a forced notify is needed
            // to push the same manager again on each change.
            CurrActivity.SubscribeSilent(activity => { ActivityUpdate.SetValueAndForceNotify(this); });
            NextActivity.SubscribeSilent(activity => { ActivityUpdate.SetValueAndForceNotify(this); });
        }

        protected override void OnDestroy()
        {
            CurrActivity.Value = null;
            _starSubscriber?.Dispose();
            _starSubscriber = null;
        }

        public void OnStart()
        {
            // The check runs first so the current activity is settled before OnActivityStart
            // decides whether to hook the goal reward.
            CheckActivities();
            OnActivityStart();
        }

        public class Activity
        {
            public ConfigActivity.Data config;
            public ReactiveSecond timeLeft;
            public DateTime startTime, endTime;

            public bool IsCurrHotel() { return config != null && config.mapId == HotelData.HotelId; }
        }

        /// <summary>
        /// Only one reason is filled in per check: star is set when stars are missing, and time
        /// plus startTime are set when the window has not opened yet.
        /// </summary>
        public class ForwardActivity
        {
            public ConfigActivity.Data config;
            public int star;
            public DateTime startTime;
            public ReactiveSecond time;

            public bool StarLack => star != 0;
            public bool NotNow => time != null;
        }

        /// <summary>
        /// EndTime is a length counted from the start, not from the week start. For example, a
        /// StartTime of 2 days and an EndTime of 3 days gives an open span from day 2 to day 5 of
        /// the week; the end moment itself already counts as closed.
        /// </summary>
        public static bool IsActivityClosed(ConfigActivity.Data activity)
        {
            var now = Game.GetServerDateTime();
            var weekStart = Tools.GetWeekStartDate();
            var start = activity.StartTime;
            var end = activity.EndTime;
            var startTime = weekStart.Add(start);
            var endTime = startTime.Add(end);
            return now < startTime || now >= endTime;
        }

        /// <summary>
        /// The count is checked first, using the second value from CountingStandardStars against
        /// the map's openStar, before the time window is checked.
        /// </summary>
        public static bool CanStartActivity(ConfigActivity.Data activity)
        {
            var stars = HotelData.CountingStandardStars();
            var map = ConfigSource<ConfigMap, ConfigMap.Data>.FindOfId(activity.mapId);
            if (stars.Item2 < map.openStar)
            {
                return false;
            }
            
            return !IsActivityClosed(activity);
        }

        void SetCurrentActivity(ConfigActivity.Data activity, DateTime start, DateTime end, TimeSpan left)
        {
            CurrActivity.Value = new Activity()
                { config = activity, startTime = start, endTime = end, timeLeft = new ReactiveSecond((float)left.TotalSeconds) };

            HotelData.Data.SetActivity(activity);

            // The close event fires after the remaining time `left`, converted by TimeSystem into
            // its own time id.
            ClassSingleton<TimeSystem>.instance.AddTimeEvent(new TimeAction()
            {
                title = "ActivityClose",
                target = this,
                timeId = ClassSingleton<TimeSystem>.instance.RealTime2DayTimeId(left),
                action = () =>
                {
                    // This runs before CurrActivity is cleared because IsInActivity reads it. Only
                    // a player inside the activity map sees the end message, and its callback
                    // sends them back to the last standard hotel.
                    if (IsInActivity)
                    {
                        UIMessage.ShowAsSingle("UIMain", "Activity/End",
                            () => { Singleton<Game>.instance.StartLastStandardHotel(); });
                    }

                    CurrActivity.Value = null;
                }
            });
        }

        /// <summary>
        /// Handler for the activity's OnGoal event. It does nothing outside the activity map, and
        /// the reward UI and the ActivityReward message follow only when AddPlayerItems reports
        /// success.
        /// </summary>
        void ActivityPhaseReward(ActivityData activityData)
        {
            if (!IsInActivity)
            {
                return;
            }
            
            var rewardData = activityData.CurrReward;

            if (DataHelper.AddPlayerItems(new[] { rewardData }))
            {
                UIReward.OpenReward(ctrl => { ctrl.SetReward(rewardData); });
                ClassSingleton<Telecaster>.instance.SendT("ActivityReward", activityData);
            }
        }

        void OnActivityStart()
        {
            if (HotelData.Data.IsActivity)
            {
                HotelData.Data.activityData.OnGoal += ActivityPhaseReward;
            }
        }

        /// <summary>
        /// Looks up the activity scheduled at `now` for the default config's map; callers ignore
        /// the second tuple value.
        /// </summary>
        static (ConfigActivity.Data, int) GetCurrActivityConfig(DateTime now)
        {
            var def = ConfigActivity.FindDefault();
            return ConfigActivity.FindOfTime(now, def.mapId);
        }

        /** 检查当前活动状态
          * @return 活动是否已开始
          */
        public bool CheckActivities()
        {
            var now = Game.GetServerDateTime();
            var weekStart = Tools.GetWeekStartDate();
            var (config, _) = GetCurrActivityConfig(now);
            // Any earlier star subscription is dropped, so the re-check made from inside the
            // subscription leaves only one live subscription.
            _starSubscriber?.Dispose();
            var map = ConfigSource<ConfigMap, ConfigMap.Data>.FindOfId(config.mapId);
            var playerStar = HotelData.CountingStandardStars();
            if (playerStar.Item2 < map.openStar) // 判断是否满足星星
            {
                // The shortfall is stored as a count, e.g. openStar 30 with 25 stars gives star =
                // 5, which makes StarLack true.
                SetForwardActivity(new ForwardActivity()
                {
                    config = config, star = map.openStar - playerStar.Item2,
                });

                // The first value delivered by the subscription is skipped, so only later star
                // changes can trigger a new check.
                var hasChecked = true;
                
                _starSubscriber = HotelData.Data.stars.Subscribe(stars =>
                {
                    if (hasChecked)
                    {
                        hasChecked = false;
                        return;
                    }

                    // Once the threshold is met, the whole check runs again, which disposes this
                    // subscription and moves on to the time checks.
                    if (HotelData.CountingStandardStars().Item2 >= map.openStar)
                    {
                        CheckActivities();
                    }
                });
                return false;
            }

            // This is the same window arithmetic as IsActivityClosed: the end is measured from the
            // start.
            var start = config.StartTime;
            var end = config.EndTime;
            var startTime = weekStart.Add(start);
            var endTime = startTime.Add(end);

            if (now < startTime)
            {
                // For example, with now at Monday 10:00 and a start at Tuesday 00:00, the gap is
                // 14 hours, so the forward countdown begins at 50400 seconds.
                var diffTime = startTime - now;
                SetForwardActivity(new ForwardActivity()
                {
                    config = config, time = new ReactiveSecond((float)diffTime.ToSeconds()), startTime = startTime
                });

                // When the event fires, the remaining time is worked out again from the server
                // clock at that moment, not taken from the `now` used here.
                ClassSingleton<TimeSystem>.instance.AddTimeEvent(new TimeAction()
                {
                    target = this,
                    timeId = ClassSingleton<TimeSystem>.instance.RealTime2DayTimeId(diffTime),
                    action = () => { SetCurrentActivity(config, startTime, endTime, endTime - Game.GetServerDateTime()); }
                });
                return false;
            }

            if (now >= startTime && now < endTime)
            {
                SetCurrentActivity(config, startTime, endTime, endTime - now);
                return true;
            }

            // Reached only when `now` is at or past this week's end. An error is logged and both
            // reactive properties are left unchanged.
            Dbg.ErrorT(this, "未找到可用活动");
            return false;
        }

        /// <summary>
        /// Only one countdown advances per call: the running activity takes priority. A pending
        /// activity caused by missing stars has no time, so the null-conditional call skips it.
        /// </summary>
        public void UpdateActivity(float deltaTime)
        {
            if (HasActivity)
            {
                CurrActivity.Value.timeLeft.Update(deltaTime);
            }
            else if (HasNextActivity)
            {
                NextActivity.Value.time?.Update(deltaTime);
            }
        }

        void SetForwardActivity(ForwardActivity fa)
        {
            NextActivity.Value = fa;
        }
    }
}
