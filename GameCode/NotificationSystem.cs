/*
 * Schedules weekly repeating Android local notifications at noon for each day of the current or
 * the upcoming in-game activity. Stop cancels every notification and starts the asynchronous
 * loading of the localized title and text. Start registers the channel when it is missing and
 * schedules only once both strings have arrived. If ActivityManager has no suitable activity yet,
 * DoSendActivityNotifications subscribes to ActivityUpdate and retries on each update until it
 * manages to schedule.
 */
using System;
using Cinemachine;
using Config;
using Core;
using GameCode.UI;
using UniRx;
using UnityEngine;
using Unity.Notifications.Android;
using UnityEngine.Android;

namespace GameCode
{
    public class NotificationSystem
    {
        private const string ActivityChannel = "ActivityChannel";
        /// <summary>
        /// Day i of an activity uses ID ActivityId + i, which keeps IDs stable so the status check
        /// can recognise notifications that are already scheduled.
        /// </summary>
        private const int  ActivityId = 1000;
        /// <summary>
        /// Guards Start against running twice, and only Stop clears it.
        /// </summary>
        private static bool _activityStarted;
        private static string _activityTitle;
        private static string _activityText;
        private static IDisposable _activityDispose;
        public static void Stop()
        {
            PrepareActivityNotification();;
        }

        public static void Start()
        {
            StartActivityNotifications();
        }
        
        private static void StartActivityNotifications()
        {
            if (_activityStarted)
            {
                return;
            }
            Debug.Log("StartActivityNotifications");
            
            var channel = AndroidNotificationCenter.GetNotificationChannel(ActivityChannel);
            // A null Id is taken to mean that the channel hasn't been registered yet.
            if (channel.Id == null)
            {
                AndroidNotificationChannel notificationChannel = new AndroidNotificationChannel()
                {
                    Id = ActivityChannel,
                    Name = "Activity Channel",
                    Importance = Importance.High,
                    Description = "Activity notifications",
                };
                AndroidNotificationCenter.RegisterNotificationChannel(notificationChannel);
                Debug.Log("RegisterNotificationChannel:ActivityChannel");
            }
            SendActivityNotifications();;
            // Set even when the strings weren't loaded and nothing was sent, so a later Start does
            // nothing until Stop runs again.
            _activityStarted = true;
        }

        private static void SendActivityNotificationWeek(DateTime dayOne, int days)
        {
            // Example: 3 days from a Monday schedules Monday, Tuesday and Wednesday with IDs 1000,
            // 1001 and 1002.
            for (var i = 0; i < days; i++)
            {
                SendActivityNotification(dayOne.AddDays(i), ActivityId + i);
            }
        }

        private static void SendActivityNotification(DateTime fireTime,int id)
        {
            // Keeps the date but moves the time to 12:00.
            fireTime = new DateTime(fireTime.Year, fireTime.Month, fireTime.Day, 12, 0, 0);
            var now = Game.GetServerDateTime();
            // Rolls forward in whole weeks until the time is no longer in the past: a noon 10 days
            // ago becomes 3 days ago and then 4 days ahead.
            while (fireTime< now)
            {
                fireTime =  fireTime.AddDays(7);
            }
            var channelStatus = AndroidNotificationCenter.CheckScheduledNotificationStatus(id);

            // An ID that is already scheduled or delivered is left alone, so repeated scheduling
            // never duplicates it; Stop's cancel-all clears these states.
            if (channelStatus == NotificationStatus.Scheduled)
            {
                return;
            }
            if (channelStatus == NotificationStatus.Delivered)
            {
                return;
            }
            // The 7-day repeat keeps each weekday firing every week after its first time.
            SendActivityNotification(id,fireTime,TimeSpan.FromDays(7));
            Debug.Log("SendActivityNotification:ActivityChannel,"+id+",FireTime:"+fireTime);
        }
        private static void SendActivityNotification(int id,DateTime dateTime,TimeSpan? repeat)
        {
            AndroidNotification notification = new AndroidNotification()
            {
                Title = _activityTitle,
                Text = _activityText,
                FireTime = dateTime,
                RepeatInterval = repeat,
                LargeIcon = "small",
                SmallIcon = "small",
                Group = Application.productName,
                ShowTimestamp = true
            };
            AndroidNotificationCenter.SendNotificationWithExplicitID(notification, ActivityChannel,id);
        }
        private static void PrepareActivityNotification()
        {
            _activityStarted = false;
            // Clears both scheduled and displayed notifications before anything is rescheduled.
            AndroidNotificationCenter.CancelAllNotifications();
            // The strings are loaded only once and then kept across later Stop calls.
            if (_activityText == null)
            {
                UITool.GetLocalizedText("UIString","Notification/ActivityText").OnSuccess(result =>
                {
                    _activityText = result;
                });
            }
            if(_activityTitle == null)
            {
                UITool.GetLocalizedText("UIString","Notification/ActivityTitle").OnSuccess(result =>
                {
                    _activityTitle = result;
                });
            }
        }

        private static void SendActivityNotifications()
        {
            // Nothing happens until both localized lookups have completed.
            if (_activityText != null && _activityTitle != null)
            {
                DoSendActivityNotifications();
            }
        }
        private static bool DoSendActivityNotifications()
        {
            if (ClassSingleton<ActivityManager>.instance == null)
            {
                // Without a manager there is nothing to subscribe to, so no retry is set up.
                return false;
            }
            if (ClassSingleton<ActivityManager>.instance.HasActivity)
            {
                var activity = ClassSingleton<ActivityManager>.instance.CurrActivity.Value;
                // The whole-day count of the config's EndTime sets how many consecutive days get a
                // notification.
                SendActivityNotificationWeek(activity.startTime, activity.config.EndTime.Days);
                return true;
            }
            if (ClassSingleton<ActivityManager>.instance.HasNextActivity)
            {
                var activityForward = ClassSingleton<ActivityManager>.instance.NextActivity.Value;
                // An upcoming activity is used only when its NotNow flag is set.
                if (activityForward.NotNow)
                {
                    SendActivityNotificationWeek(activityForward.startTime, activityForward.config.EndTime.Days);
                    return true;
                }
            }
            // Only one waiting subscription may exist at a time.
            _activityDispose?.Dispose();
            _activityDispose = ClassSingleton<ActivityManager>.instance.ActivityUpdate.SubscribeSilent(manager =>
            {
                // A failed retry goes through this same path again, which swaps in a fresh
                // subscription. A successful one disposes the subscription.
                if (DoSendActivityNotifications())
                {
                    _activityDispose?.Dispose();
                }
            });
            return false;
        }
        
    }
}
