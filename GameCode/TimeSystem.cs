/*
 * Runs the game clock: each frame the real delta is scaled by timeScale and the clock moves in
 * one-second steps. Each step fires the every-minute, every-hour and every-day buckets as
 * boundaries are crossed, plus any exact-time events keyed by the new time. The current time is
 * published through static fields that other systems read, saved to HotelTime on each step, and
 * announced through OnTimeChange once per frame. SetTime, AddTime and JumpTime move the clock
 * directly, and only JumpTime also runs exact-time events in the skipped span. Updates advance
 * nothing until Active is set, as InitTime does.
 */
using System;
using System.Linq;
using Core;
using UnityEngine;
using System.Collections.Generic;

namespace GameCode
{
    public class TimeSystem : ClassGameSystem<TimeSystem>, IGameLooper
    {
        const int TimeSnap = 1; // seconds
        bool _active;
        TimeSpan _nowTime;
        /// <summary>
        /// At 120, one real second is two game minutes.
        /// </summary>
        public float timeScale = 120f;
        /// <summary>
        /// Captured in OnAwake. The real-to-game conversions use this copy, so SetTimeScale, such
        /// as pausing with 0, leaves them unchanged.
        /// </summary>
        float _timeScale; // backup
        float _timeDelta;
        
        public static float totalTime; // total game time elapsed
        public static int seconds;
        public static float deltaTime; // 防止取到timeScale为0

        public static int timeId;
        public static int dayTimeId;

        /// <summary>
        /// Truncates, so 45000 seconds gives hour 12.
        /// </summary>
        public static int Hour => (int) (seconds / 3600f);

        public event Action<TimeSpan> OnTimeChange;
        public float TimeScaleOriginal => _timeScale;

        public TimeSpan Now
        {
            // Fires OnTimeChange on each assignment, while SetTimeInternal writes the field
            // directly and does not notify.
            private set
            {
                _nowTime = value;
                OnTimeChange?.Invoke(value);
            }
            get => _nowTime;
        }

        public bool Active
        {
            get => _active;
            set
            {
                _active = value;
            }
        }
        
        public const int EndTimeOfDay = 235959;
        // key为时间Id 21:30 -> 213000
        Dictionary<int, TimeEvents> _timeEvents;
        TimeEvents _everyDayEvents;
        TimeEvents _everyHourEvents;
        TimeEvents _everyMinuteEvents;
        /// <summary>
        /// Last instant whose exact-time events were checked, so the same instant is not fired
        /// twice.
        /// </summary>
        TimeSpan _checkedTimeId;

        protected override void OnAwake()
        {
            _timeScale = timeScale;
            // The three bucket lists share this dictionary with the exact-time lists, using the
            // TimeType values as their keys.
            _timeEvents = new Dictionary<int, TimeEvents>
            {
                {(int) TimeType.EveryMinute, _everyMinuteEvents = new TimeEvents()},
                {(int) TimeType.EveryHour, _everyHourEvents = new TimeEvents()},
                {(int) TimeType.EveryDay, _everyDayEvents = new TimeEvents()}
            };
        }

        public void SubscribeTime(Action<TimeSpan> onTime)
        {
            OnTimeChange += onTime;
            // The new handler is called once immediately with the current time.
            onTime?.Invoke(Now);
        }

        public void SetTimeScale(float ts)
        {
            timeScale = ts;
        }
        
        public float ToRealTime(float gameTime)
        {
            return gameTime / TimeScaleOriginal;
        }
        
        public int ToGameSeconds(int realSeconds)
        {
            return (int) (realSeconds * TimeScaleOriginal);
        }

        /// <summary>
        /// Returns the game day timeId at the moment a real-time span from now. At scale 120, a
        /// 30-second span adds 3600 game seconds to the current seconds.
        /// </summary>
        public int RealTime2DayTimeId(TimeSpan timeSpan)
        {
            return (seconds + ToGameSeconds(timeSpan.ToDaySeconds())).ToDayTimeId();
        }

        public void InitTime(float gameTime)
        {
            totalTime = 0;
            // totalTime restarts at zero. SetTimeInternal then fills the statics and fires events
            // for the start instant before the clock becomes active.
            SetTimeBySeconds((int) gameTime);
            SetTimeInternal(Now);
            Active = true;
        }

        public bool InSleepTime()
        {
            return InSleepTime(seconds);
        }

        public bool InSleepTime(int time)
        {
            var config = Config.ConfigGame.Config;
            // Half-open range, so getUpTime itself counts as awake.
            return time >= config.sleepTime.ToSeconds() && time < config.getUpTime.ToSeconds();
        }
        
        public bool IsAfter(int formatTime)
        {
            return formatTime.ToSeconds() > seconds;
        }

        public bool IsUpdate => true;
        public bool IsFixedUpdate => false;
        public bool IsLateUpdate => false;
        
        public void OnUpdate(float delta)
        {
            if (_active)
                TimeUpdate(delta);
        }

        public void OnFixedUpdate(float delta)
        {
            
        }

        public void OnLateUpdate(float delta)
        {
            
        }

        void TimeUpdate(float delta)
        {
            // For example, 0.016 s at scale 120 is 1.92 game seconds, so the loop takes one step
            // and carries 0.92 into the next frame.
            delta *= timeScale;

            // With timeScale 0 nothing moves, and deltaTime keeps its previous value.
            if (delta <= 0)
                return;

            deltaTime = delta;
            totalTime += delta;
            _timeDelta += delta;
            bool needSet = false;
            TimeSpan node = _nowTime;
            while (_timeDelta >= TimeSnap)
            {
                var lastTotalMinutes = (int) node.TotalMinutes;
                var lastTotalHours = (int) node.TotalHours;
                var lastTotalDays = (int) node.TotalDays;
                
                needSet = true;
                _timeDelta = Mathf.Max(0, _timeDelta - TimeSnap);
                node = node.Add(new TimeSpan(0,0,TimeSnap));
                SetTimeInternal(node);

                // Each step is one second, so each span is 0 or 1. Stepping from 3599 s to 3600 s
                // crosses both a minute and an hour.
                int minSpan = (int) node.TotalMinutes - lastTotalMinutes;
                int hourSpan = (int) node.TotalHours - lastTotalHours;
                int daySpan = (int) node.TotalDays - lastTotalDays;
                // Buckets run in day, hour, minute order, so at midnight the day actions fire
                // before the hour and minute ones.
                while (daySpan > 0)
                {
                    daySpan--;
                    _everyDayEvents.Invoke();
                }

                while (hourSpan > 0)
                {
                    hourSpan--;
                    _everyHourEvents.Invoke();
                }
                
                while (minSpan > 0)
                {
                    minSpan--;
                    _everyMinuteEvents.Invoke();
                }
            }

            // Listeners get one notification per frame with the final time, however many steps
            // ran.
            if (needSet)
                Now = node;
        }

        void SetTimeInternal(TimeSpan timeSpan)
        {
            _nowTime = timeSpan;
            timeId = timeSpan.ToTimeId();
            dayTimeId = timeSpan.ToDayTimeId();
            seconds = Convert.ToInt32(timeId.ToSeconds());
            // Writes the save data on every one-second step.
            Data.SingleSaveData<Data.HotelTime>.Data.SetGameTime(seconds);
            TimeIdEventInvoke(timeSpan);
        }

        public void SetTime(TimeSpan timeSpan)
        {
            SetTimeInternal(timeSpan);
            Now = timeSpan;
        }
        
        /// <summary>
        /// 时光机 (恢复正在运行的任务)
        /// </summary>
        public void JumpTime(TimeSpan targetTime)
        {
            // Exact-time events whose key falls within (start, end) run in time order once the
            // time is set. The every-minute, every-hour and every-day buckets are skipped because
            // their keys are negative.
            int start = seconds, end = targetTime.ToSeconds();
            // SetTime fires the target instant's events itself, so the range below stops before
            // end.
            SetTime(targetTime);
            // start + 1 leaves out the instant that was current before the jump.
            InvokeTimeEventsRange(start + 1, end);
        }
        
        void InvokeTimeEventsRange(int start, int end)
        {
            // Converts every key to seconds, then runs the matching lists in ascending time order.
            var events = _timeEvents.Where(te => 
                {
                    int time = te.Key.ToSeconds();
                    return time >= start && time < end;
                })
                .OrderBy(te => te.Key.ToSeconds());
            foreach (var te in events)
            {
                PushTimeEvent(te.Value);
            }
        }

        /// <summary>
        /// 增加时间
        /// </summary>
        public void AddTime(int h, int m, int s)
        {
            AddTime(new TimeSpan(h,m,s));
        }
        
        /// <summary>
        /// Only the exact-time events at the resulting instant fire. Bucket events and events in
        /// between are not run.
        /// </summary>
        public void AddTime(TimeSpan timeSpan)
        {
            var node = _nowTime;
            node = node.Add(timeSpan);
            SetTime(node);
        }

        public void AddEveryEvent(TimeType type, TimeAction e)
        {
            // A type with no bucket key adds nothing.
            if (_timeEvents.TryGetValue((int) type, out var te) && te != null)
            {
                te.events.Add(e);
            }
        }

        void SetTimeBySeconds(int second)
        {
            Now = new TimeSpan(0, 0, second);
        }

        void TimeIdEventInvoke(TimeSpan eventTime)
        {
            if (_checkedTimeId == eventTime) return;
            _checkedTimeId = eventTime;
            
            // A match on the day timeId wins, and the full timeId list is then not checked.
            if (_timeEvents.TryGetValue(dayTimeId, out var te))
            {
                PushTimeEvent(te); return;
            }
            if (_timeEvents.TryGetValue(timeId, out var te2))
            {
                PushTimeEvent(te2);
            }
        }

        public bool HasEvent(int eventId)
        {
            // Linear search over every list, buckets included.
            foreach (var te in _timeEvents.Values)
            {
                foreach (var e in te.events)
                {
                    if (e.eventId == eventId)
                        return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// 添加时间事件
        /// </summary>
        public void AddTimeEvent(TimeAction action)
        {
            // An eventId already registered in any list is ignored, so re-adding the same
            // TimeAction does nothing.
            if (HasEvent(action.eventId))
            {
                return;
            }
            
            // A passed time with triggerIfPass runs the action immediately without storing it,
            // e.g. now 213000 and the action at 200000. A passed time without triggerIfPass is
            // stored and waits for its key to match again.
            if (action.triggerIfPass && timeId > action.timeId)
            {
                PushTimeEventAction(action);
            }
            else
            {
                if (!_timeEvents.TryGetValue(action.timeId, out var te))
                {
                    _timeEvents[action.timeId] = te = new TimeEvents();
                }
                te.events.Add(action);
            }
        }

        void PushTimeEvent(TimeEvents e)
        {
            foreach (var te in e.events)
            {
                // Each action is isolated, so a throwing one is logged and the rest still run. The
                // list is not emptied after running.
                try
                {
                    PushTimeEventAction(te);
                }
                catch (Exception exc)
                {
                    Dbg.ErrorT(exc, this);
                }
            }
        }

        void PushTimeEventAction(TimeAction timeEvent)
        {
            timeEvent.action?.Invoke();
        }

        /// <summary>
        /// Removes actions whose target is the same object reference, across every list. A null
        /// target removes nothing.
        /// </summary>
        public void ClearEventOfTarget(object target)
        {
            foreach (var te in _timeEvents.Values)
            {
                te.Clear(target);
            }
        }

        protected override void OnDestroy()
        {
            Active = false;
            _timeEvents.Clear();
        }

        class TimeEvents
        {
            public readonly List<TimeAction> events;

            public TimeEvents()
            {
                events = new List<TimeAction>(16);
            }

            public void Clear(object target)
            {
                if (target == null)
                    return;
                events.RemoveAll(e => e.target == target);
            }

            public void Invoke()
            {
                if (events.Count <= 0)
                    return;

                foreach (var e in events)
                {
                    e.action?.Invoke();
                }
            }
        }
    }
}
