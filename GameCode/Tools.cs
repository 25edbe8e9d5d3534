/*
 * Static extension helpers. Time helpers pack hours, minutes and seconds into a decimal time id
 * (h*10000 + m*100 + s, with days in the millions) and convert between ids, seconds, TimeSpan and
 * display strings. Other helpers map action, room and item types to each other and to animations.
 * Further helpers attach one-shot Behavior Designer callbacks, destroy and release addressable
 * instances, add success and failure callbacks to Addressables handles, move calls onto the
 * caller's SynchronizationContext, filter UniRx subscriptions and build sprite-digit strings.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Config;
using Core;
using GameCode.AI;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;

namespace GameCode
{
    public static class Tools
    {
        #region TimeComposeString

        /// <summary>
        /// Unit suffixes for ToTimeString. For example, id 10502 gives "1h5m2s".
        /// </summary>
        const string Minute = "m";
        const string Second = "s";
        const string Hour = "h";
        const string Day = "d";

        /// <summary>
        /// toTimeString
        /// </summary>
        /// <param name="timeId"></param>
        /// <returns>hours > 0 h min s</returns>
        public static string ToTimeString(this int timeId)
        {
            var (h, m, s) = timeId.ToTimeTuple();
            // Parts are not zero-padded, and the hour part is dropped when zero, so 502 gives
            // "5m2s".
            return h > 0
                ? h + Hour + m + Minute + s + Second
                : m + Minute + s + Second;
        }

        public static string SecondsToHMS(this int seconds)
        {
            // Goes through a TimeSpan whose Hours excludes days. 3725 gives "01:02:05", but 90000
            // (one day and one hour) gives "01:00:00".
            var (h, m, s) = seconds.ToTimeId().ToTimeTuple();
            var hStr = h.ToTimeComposeString();
            var mStr = m.ToTimeComposeString();
            var sStr = s.ToTimeComposeString();
            return hStr + ":" + mStr + ":" + sStr;
        }

        public static int ToIntTotalSeconds(this System.TimeSpan timeSpan)
        {
            // The cast truncates toward zero, so 59.9 seconds gives 59.
            return (int)timeSpan.TotalSeconds;
        }

        public static string ToHmsString(this System.TimeSpan timeSpan)
        {
            return ToIntTotalSeconds(timeSpan).SecondsToHMS();
        }

        public static string Seconds2Localized2(TimeSpan timeSpan)
        {
            // Prints only the two largest units from days down. 1 day 3 hours gives "1" plus Day
            // plus "3" plus Hour, and 2 minutes 5 seconds gives "2" plus Minute plus "5" plus
            // Second.
            if (timeSpan.Days > 0)
            {
                return timeSpan.Days + LocalizationManager.Day + timeSpan.Hours +
                       LocalizationManager.Hour;
            }

            if (timeSpan.Hours > 0)
            {
                return timeSpan.Hours + LocalizationManager.Hour + timeSpan.Minutes +
                       LocalizationManager.Minute;
            }

            return timeSpan.Minutes + LocalizationManager.Minute + timeSpan.Seconds +
                   LocalizationManager.Second;
        }

        public static string Seconds2Localized2(this int seconds)
        {
            // Truncates to two units before formatting, which matches what the TimeSpan overload
            // prints.
            return Seconds2Localized2(Seconds2Format2(seconds));
        }

        public static TimeSpan Seconds2Format2(int seconds)
        {
            // Keeps the two largest units and drops the rest. 90061 seconds (1d 1h 1m 1s) becomes
            // 1d 1h, and 3661 becomes 1h 1m.
            var timeSpan = new TimeSpan(0, 0, seconds);
            if (timeSpan.Days > 0)
            {
                return new TimeSpan(timeSpan.Days, timeSpan.Hours, 0, 0);
            }

            if (timeSpan.Hours > 0)
            {
                return new TimeSpan(timeSpan.Hours, timeSpan.Minutes, 0);
            }

            return new TimeSpan(0, timeSpan.Minutes, timeSpan.Seconds);
        }

        public static string ToHM24String(this int timeId)
        {
            // Returns a 12-hour clock with seconds dropped. The suffix is taken before the
            // subtraction, so 130500 gives "01:05PM", 123000 gives "12:30PM" and 1500 gives
            // "00:15AM".
            var (h, m, s) = timeId.ToTimeTuple();
            var suffix = GetHour24Suffix(h);
            if (h > 12)
            {
                h -= 12;
            }

            var hStr = h.ToTimeComposeString();
            var mStr = m.ToTimeComposeString();
            return hStr + ":" + mStr + suffix;
        }

        public static string GetHour24Suffix(this int hour)
        {
            // Hour 12 counts as PM.
            return hour >= 12 ? "PM" : "AM";
        }

        public static string ToHour24String(this int hour)
        {
            // The hour is padded but not reduced. 9 gives "09AM".
            var hStr = hour.ToTimeComposeString();
            var suffix = GetHour24Suffix(hour);
            return hStr + suffix;
        }

        /// <summary>
        /// 补全位数， 如 5 == "05"
        /// </summary>
        /// <param name="timeValue"></param>
        /// <returns></returns>
        public static string ToTimeComposeString(this int timeValue)
        {
            //10, 20, 30, 40, 50, 59 
            return timeValue >= 10 ? timeValue.ToString() : "0" + timeValue;
        }


        /// <summary>
        /// 构建时间日期时分秒 -- 从右到左一次是秒分时
        /// 10102
        /// 
        /// 对应1点1分2秒
        /// (hour): [0-24] minute:秒[0-59]
        /// 
        /// 如毫秒缩小一百倍
        /// </summary>
        /// <param name="h"></param>
        /// <param name="m"></param>
        public static int BuildTimeId(int h, int m, int s)
        {
            //H-D M-T S-O
            return s + m * 100 + h * 10000;
        }

        //100天截止
        public static int BuildTimeId(int d, int h, int m, int s)
        {
            // Days sit in the millions, so 2 days 1:01:02 gives 2010102. ToTimeTuple does not
            // split days out again; it reads that id as h=201. Ids stay in int range up to 2147
            // days.
            return BuildTimeId(h, m, s) + d * 1000000;
        }

        public static int ToTimeId(this TimeSpan timeSpan)
        {
            // Uses the Hours component, which excludes whole days, so 1 day 2 hours gives 20000.
            return BuildTimeId(timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }

        public static int ToDayTimeId(this TimeSpan timeSpan)
        {
            // Keeps whole days in the millions digits.
            return BuildTimeId(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }

        public static int ToSeconds(this TimeSpan timeSpan)
        {
            // Ignores Days. ToDaySeconds adds them back at 86400 each.
            return timeSpan.Hours * 3600 + timeSpan.Minutes * 60 + timeSpan.Seconds;
        }

        public static int ToDaySeconds(this TimeSpan timeSpan)
        {
            return timeSpan.Days * 86400 + timeSpan.ToSeconds();
        }

        public static int TimeIdAdd(this int timeId, int seconds)
        {
            // Wraps past midnight because ToTimeId drops days. 233000 plus 3600 seconds is 88200
            // seconds, which becomes 1 day 0:30:00 and then id 3000.
            return (timeId.ToSeconds() + seconds).ToTimeId();
        }

        /// <summary>
        /// Split timeId to three parts
        /// </summary>
        /// <param name="timeId"></param>
        /// <returns></returns>
        public static (int h, int m, int s) ToTimeTuple(this int timeId)
        {
            // Splits by decimal position. For 10502, h = 1, m = 502 / 100 = 5 and s = 10502 -
            // 10000 - 500 = 2. Parts are not range-checked, so 199 gives m=1, s=99.
            var h = (timeId / 10000);
            var leftHour = h * 10000;
            var m = (timeId - leftHour) / 100;
            var s = timeId - h * 10000 - m * 100;
            return (h, m, s);
        }

        public static int ToSeconds(this int timeId)
        {
            var (h, m, s) = timeId.ToTimeTuple();
            // For example, 10502 gives 2 + 300 + 3600 = 3902.
            return s + m * 60 + h * 3600;
        }

        public static int ToTimeId(this int seconds)
        {
            // The four-argument constructor takes days first, so seconds carry into days, and
            // ToTimeId then drops those days.
            return new TimeSpan(0, 0, 0, seconds).ToTimeId();
        }

        public static int ToDayTimeId(this int seconds)
        {
            return new TimeSpan(0, 0, 0, seconds).ToDayTimeId();
        }

        public static TimeSpan ToTimeSpan(this int timeId)
        {
            var (h, m, s) = timeId.ToTimeTuple();
            // The TimeSpan constructor carries out-of-range parts, so id 199 becomes 0:02:39.
            return new TimeSpan(h, m, s);
        }

        public static TimeSpan DropDays(this TimeSpan ts)
        {
            // Keeps only the time of day, so 1 day 2:00:00 becomes 2:00:00.
            return new TimeSpan(ts.Hours, ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// works for int,float
        /// </summary>
        /// <param name="gameTime"></param>
        /// <returns></returns>
        public static float ToRealTime(this float gameTime)
        {
            // Forwards to the TimeSystem instance, which does the conversion.
            return ClassSingleton<TimeSystem>.instance.ToRealTime(gameTime);
        }

        public static DateTime GetWeekStartDate()
        {
            var date = DateTime.Today;
            // DayOfWeek counts Sunday as 0. The result is the latest Sunday at local midnight,
            // today included; a Wednesday subtracts 3 days.
            return date.AddDays(-(int)date.DayOfWeek);
        }

        public static bool IsComplete(long startTime, int seconds, out TimeSpan left)
        {
            // On completion, left stays zero.
            left = default;
            var gone = startTime.TimeGone();
            var finishSpan = new TimeSpan(0, 0, seconds);
            if (gone >= finishSpan)
                return true;
            // For example, a start 30 seconds ago with seconds 100 gives false and left 70
            // seconds.
            left = finishSpan - gone;
            return false;
        }

        public static TimeSpan TimeGone(this long startTime)
        {
            // Treats startTime as DateTime ticks and measures against server time, not the local
            // clock.
            return Game.GetServerDateTime() - new DateTime(startTime);
        }

        public static bool IsMoreThan1Day(this long startTime)
        {
            // A non-positive start counts as never started. Otherwise exactly 24 hours already
            // returns true.
            if (startTime <= 0)
                return false;
            var now = Game.GetServerDateTime();
            var start = new DateTime(startTime);
            return (now - start).TotalDays >= 1;
        }

        #endregion

        #region RoomType

        /// <summary>
        /// Unlisted actions map to guest rooms.
        /// </summary>
        public static RoomType ToRoomType(this ActionType actionType)
        {
            // BackRoom and every unlisted action both give GuestRoom.
            switch (actionType)
            {
                case ActionType.Spring:
                    return RoomType.SpringRoom;
                case ActionType.Eat:
                    return RoomType.DiningRoom;
                case ActionType.BackRoom:
                    return RoomType.GuestRoom;
                case ActionType.Play:
                    return RoomType.EntertainingRoom;
                case ActionType.Visit:
                    return RoomType.MuseumRoom;
                case ActionType.Drink:
                    return RoomType.BarRoom;
                case ActionType.Massage:
                    return RoomType.MassageRoom;
                default:
                    return RoomType.GuestRoom;
            }
        }

        public static ActionType ToActionType(this RoomType roomType)
        {
            // Inverts ToRoomType for the seven rooms; GuestRoom maps back to BackRoom. Any other
            // room gives Idle, so an action such as Sleep goes to GuestRoom and comes back as
            // BackRoom.
            switch (roomType)
            {
                case RoomType.SpringRoom:
                    return ActionType.Spring;
                case RoomType.DiningRoom:
                    return ActionType.Eat;
                case RoomType.GuestRoom:
                    return ActionType.BackRoom;
                case RoomType.EntertainingRoom:
                    return ActionType.Play;
                case RoomType.MuseumRoom:
                    return ActionType.Visit;
                case RoomType.BarRoom:
                    return ActionType.Drink;
                case RoomType.MassageRoom:
                    return ActionType.Massage;
            }

            return ActionType.Idle;
        }

        public static ActionType ToActionType(this ItemType itemType)
        {
            // Range checks rely on the ItemType enum order: DiningTable up to FrontTable eat,
            // IntroBoard up to MassageChair visit.
            if (itemType >= ItemType.DiningTable && itemType < ItemType.FrontTable)
                return ActionType.Eat;
            // The ranges are tested first, so an item inside either range never reaches the
            // switch. MassageChair and FrontTable are the exclusive ends, so MassageChair is
            // handled by the switch.
            if (itemType >= ItemType.IntroBoard && itemType < ItemType.MassageChair)
                return ActionType.Visit;
            switch (itemType)
            {
                case ItemType.Toilet:
                    return ActionType.Shit;
                case ItemType.Bed:
                    return ActionType.Sleep;
                case ItemType.DeckChair:
                    return ActionType.Sleep;
                case ItemType.Billiard:
                    return ActionType.Play;
                case ItemType.WineTable:
                    return ActionType.Eat;
                case ItemType.MassageChair:
                    return ActionType.Massage;
            }

            return ActionType.Idle;
        }

        public static AgentAnimType ToAnimType(this ActionType actionType)
        {
            switch (actionType)
            {
                case ActionType.Play:
                    return AgentAnimType.Play;
                case ActionType.Visit:
                    return AgentAnimType.Visit;
                case ActionType.Eat:
                    return AgentAnimType.Eat;
                // Sleep and Massage both play the Sleep animation; every unlisted action idles.
                case ActionType.Sleep:
                    return AgentAnimType.Sleep;
                case ActionType.Massage:
                    return AgentAnimType.Sleep;
            }

            return AgentAnimType.Idle;
        }

        public static AgentAnimType ToAnimType(this ItemType itemType)
        {
            // Composes both maps. Bed goes to Sleep and plays Sleep, MassageChair goes to Massage
            // and plays Sleep, and Toilet goes to Shit and plays Idle.
            return itemType.ToActionType().ToAnimType();
        }

        #endregion

        #region NPC Behavior Ext

        public static void NotNull(this SharedVariable variable)
        {
            // Checks the variable's held value, not the reference. The message names the
            // SharedVariable type.
            if (variable.GetValue() == null)
            {
                throw new System.NullReferenceException($"{variable.GetType()} is null");
            }
        }

        public static void NotNull(this object variable)
        {
            if (variable == null)
            {
                throw new System.NullReferenceException();
            }
        }

        public static T FindTask<T>(this BehaviorTree behaviorTree, string name) where T : Task
        {
            // Casting through object lets any Task subtype compile. A task of a different type
            // throws InvalidCastException at run time.
            return (T)(object)behaviorTree.FindTaskWithName(name);
        }

        public static bool InTime(this ConfigRoom.Data config, int index, float time)
        {
            // An index without times counts as closed.
            if (!config.HasTime(index))
                return false;
            var openTime = config.GetOpenTime(index).ToSeconds();
            var closeTime = config.GetCloseTime(index).ToSeconds();
            // Both bounds go through ToSeconds, so time must be in seconds. The window includes
            // open and excludes close: with 32400 and 64800, 64800 is outside.
            return openTime <= time && time < closeTime;
        }


        public static void OnEndOnce(this Behavior behavior, Behavior.BehaviorHandler handler)
        {
            // A named local function can remove itself from the event, which a lambda could not do
            // as easily.
            behavior.OnBehaviorEnd += OnBehaviorEnd;
            return;

            void OnBehaviorEnd(Behavior b)
            {
                // Unsubscribes before calling handler, so it runs at most once even if handler
                // throws or restarts the tree.
                b.OnBehaviorEnd -= OnBehaviorEnd;
                try
                {
                    // Skipped while the hotel is being destroyed, the game is quitting or no
                    // BehaviorManager exists. Exceptions are logged rather than passed on to the
                    // event's raiser.
                    if (!Game.IsHotelDestroying && !Game.IsQuitting
                                                && BehaviorManager.instance != null)
                    {
                        handler?.Invoke(b);
                    }
                }
                catch (System.Exception e)
                {
                    Utility.Error(e, "OnBehaviorEnd");
                }
            }
        }

        public static void OnStartOnce(this Behavior behavior, Behavior.BehaviorHandler handler)
        {
            behavior.OnBehaviorStart += OnBehaviorStart;
            return;

            void OnBehaviorStart(Behavior b)
            {
                // Only quitting suppresses the call here.
                if (!Game.IsQuitting)
                {
                    handler?.Invoke(b);
                }

                // Unlike OnEndOnce, removal comes after handler and without a catch, so an
                // exception from handler leaves this subscribed for the next start.
                b.OnBehaviorStart -= OnBehaviorStart;
            }
        }

        #endregion

        #region GameObject

        public static void SetParentActive(this Component component, bool active)
        {
            // Toggles the parent GameObject, not the component's own. A root transform has no
            // parent and throws here.
            component.transform.parent.gameObject.SetActive(active);
        }

        public static void DestroyInstance(this GameObject gameObject, bool release = true)
        {
            // Unity's bool operator is false for destroyed objects as well as null, so both are
            // skipped.
            if (!gameObject)
                return;
            // Hands the instance to Addressables before Destroy. Pass false for objects that
            // Addressables did not create.
            if (release)
                ReleaseInstance(gameObject);
            UnityEngine.Object.Destroy(gameObject);
        }

        public static void ReleaseInstance(this GameObject gameObject)
        {
            Addressables.ReleaseInstance(gameObject);
        }

        public static void SetPosVector2(this Transform transform, Vector2 pos)
        {
            // Copies x and y and keeps the existing z.
            Vector3 p = transform.position;
            p.x = pos.x;
            p.y = pos.y;
            transform.position = p;
        }

        /// <summary>
        /// z需要为0
        /// </summary>
        /// <param name="transform"></param>
        public static void SetPosZ0(this Transform transform)
        {
            Vector3 p = transform.position;
            p.z = 0;
            transform.position = p;
        }


        #endregion

        #region Addressables

        public static AsyncOperationHandle<TObject> OnSuccess<TObject>(this AsyncOperationHandle<TObject> handle,
            System.Action<TObject> success,
            System.Action fail = null)
        {
            // An invalid handle gets no callbacks, so neither success nor fail runs. The cast
            // reuses the non-generic overload below.
            if (handle.IsValid())
                ((AsyncOperationHandle)handle).OnSuccess(success, fail);
            return handle;
        }

        public static bool IsSuccess<TObject>(this AsyncOperationHandle<TObject> handle)
        {
            // Not done, failed and cancelled handles all give false.
            return handle.IsDone && handle.Status == AsyncOperationStatus.Succeeded;
        }

        public static bool IsSuccess(this AsyncOperationHandle handle)
        {
            return handle.IsDone && handle.Status == AsyncOperationStatus.Succeeded;
        }

        public static AsyncOperationHandle OnSuccess<TObject>(this AsyncOperationHandle handle,
            System.Action<TObject> success, System.Action fail = null)
        {
            handle.Completed += (operationHandle) =>
            {
                // Result is cast to TObject, so a mismatched type throws inside the callback. On
                // failure, fail runs before the error is logged.
                if (handle.IsDone && handle.Status == AsyncOperationStatus.Succeeded)
                {
                    success?.Invoke((TObject)handle.Result);
                }
                else
                {
                    fail?.Invoke();
                    Dbg.Error("AsyncOperationHandle Failed:" + handle.OperationException.Message);
                }
            };
            return handle;
        }

        #endregion

        #region Task

        public static bool IsTrue(this System.Threading.Tasks.Task<bool> task)
        {
            // && short-circuits, so Result is read only after a successful completion, when
            // reading it cannot block.
            return task.IsSuccess() && task.Result;
        }

        public static bool IsSuccess<T>(this System.Threading.Tasks.Task<T> task)
        {
            // IsCompleted is also true for faulted and cancelled tasks, so those are tested first.
            // Only a fault is logged, and a pending task gives false.
            if (task.IsFaulted)
            {
                Dbg.Error($"TaskError: {task.Exception}");
                return false;
            }

            if (task.IsCanceled)
                return false;
            return task.IsCompleted;
        }

        /// <summary>
        /// Runs action once the task has ended (done, faulted or cancelled) on the caller's
        /// SynchronizationContext, i.e. the main thread. The returned task gives the task's result,
        /// or fails when the task or the action failed.
        /// </summary>
        public static async System.Threading.Tasks.Task<T> ContinueWithOnMT<T>(
            this System.Threading.Tasks.Task<T> task, Action<System.Threading.Tasks.Task<T>> action)
        {
            // The wait is on the non-generic Task because SuppressThrowing is not accepted for
            // Task<T> awaits. The wait itself never throws, so action always runs.
            await ((System.Threading.Tasks.Task) task).ConfigureAwait(
                System.Threading.Tasks.ConfigureAwaitOptions.ContinueOnCapturedContext |
                System.Threading.Tasks.ConfigureAwaitOptions.SuppressThrowing);
            action(task);
            return await task;
        }

        /// <summary>
        /// Posts the call to the caller's SynchronizationContext, i.e. the main thread; without one
        /// it runs at once.
        /// </summary>
        public static void InvokeOnMainThread<T>(this Action<T> action, T arg)
        {
            var context = System.Threading.SynchronizationContext.Current;
            if (context == null)
            {
                action(arg);
                return;
            }

            // Post always defers, even on the main thread, so action runs after the current code
            // returns.
            context.Post(_ => action(arg), null);
        }

        #endregion

        #region Rx

        /// <summary>
        /// Subscribe with each value, the current one first, handed to onNext on the main thread.
        /// </summary>
        public static IDisposable SubscribeCTM<T>(this ReactiveProperty<T> property, Action<T> onNext)
        {
            // With a context, even the current value arrives after Subscribe has returned, not
            // during it.
            return property.Subscribe(value => onNext.InvokeOnMainThread(value));
        }

        /// <summary>
        /// Subscribe without the call that ReactiveProperty makes at once with its current value;
        /// only later changes reach onNext.
        /// </summary>
        public static IDisposable SubscribeSilent<T>(this ReactiveProperty<T> property, Action<T> onNext)
        {
            // The flag is captured per call, so each subscription skips its own first value.
            var first = true;
            return property.Subscribe(value =>
            {
                if (first)
                {
                    first = false;
                    return;
                }

                onNext(value);
            });
        }

        #endregion

        #region Log

        /// <summary>
        /// Logs string.Format(format, args) tagged with the type name, e.g. "Game: msg".
        /// </summary>
        [System.Diagnostics.Conditional("DBG_LOG")]
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Debug(this string format, Type type, params object[] args)
        {
            // The Conditional attributes remove calls and their argument evaluation unless DBG_LOG
            // or DEBUG is defined.
            Dbg.Log($"{type.Name}: {string.Format(format, args)}");
        }

        #endregion

        #region Animator

        public static AnimationClip FindAnimClip(this Animator animator, string name)
        {
            // Linear search that returns the first clip whose name matches exactly, case included,
            // or null.
            var animationClips = animator.runtimeAnimatorController.animationClips;
            for (int i = 0, length = animationClips.Length; i < length; i++)
            {
                var clip = animationClips[i];
                if (clip.name.Equals(name, System.StringComparison.Ordinal))
                    return clip;
            }

            return null;
        }

        #endregion

        #region TMProSpriteNum

        public static string ConvertToSpriteNum(this int value)
        {
            var result = string.Empty;
            // Works per character, so 305 gives "<sprite=3>  <sprite=0>  <sprite=5>". A leading
            // minus sign gets its own tag, "<sprite=->".
            var intStr = value.ToString();
            for (int i = 0; i < intStr.Length; i++)
            {
                if (i > 0)
                {
                    result += "  ";
                }

                result += "<sprite=" + intStr[i] + ">";
            }

            return result;
        }

        public static void SetSprite(this SpriteRenderer image, string path)
        {
            // Loads asynchronously, so the sprite is set when the load completes, not before this
            // returns.
            ClassSingleton<AssetManager>.instance.GetAsync<Sprite>(path,
                (sprite) => { image.sprite = sprite; });
        }

        #endregion
    }
}
