// Stand-in for Unity's Mobile Notifications package (Unity.Notifications.Android): the calls keep what they are given; nothing is delivered.
using System;
using System.Collections.Generic;

namespace Unity.Notifications.Android
{
    public enum Importance
    {
        None = 0,
        Low = 2,
        Default = 3,
        High = 4,
    }

    public enum NotificationStatus
    {
        Unavailable = -1,
        Unknown = 0,
        Scheduled = 1,
        Delivered = 2,
    }

    public struct AndroidNotificationChannel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Importance Importance { get; set; }
    }

    public struct AndroidNotification
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public DateTime FireTime { get; set; }

        public TimeSpan? RepeatInterval { get; set; }

        public string SmallIcon { get; set; }

        public string LargeIcon { get; set; }

        public string Group { get; set; }

        public bool ShowTimestamp { get; set; }
    }

    public static class AndroidNotificationCenter
    {
        private static readonly Dictionary<string, AndroidNotificationChannel> s_Channels = new Dictionary<string, AndroidNotificationChannel>();
        private static readonly Dictionary<int, (AndroidNotification notification, string channel)> s_Scheduled = new Dictionary<int, (AndroidNotification, string)>();

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel) => s_Channels[channel.Id] = channel;

        /// <summary>The registered channel, or a blank one (Id null) for an unknown id.</summary>
        public static AndroidNotificationChannel GetNotificationChannel(string channelId)
            => channelId != null && s_Channels.TryGetValue(channelId, out var channel) ? channel : default;

        /// <summary>
        /// Only records the notification under its id, replacing any earlier one with that id;
        /// nothing reaches Android, unlike the package.
        /// </summary>
        public static void SendNotificationWithExplicitID(AndroidNotification notification, string channelId, int id)
            => s_Scheduled[id] = (notification, channelId);

        /// <summary>A sent notification stays scheduled (nothing is delivered here).</summary>
        public static NotificationStatus CheckScheduledNotificationStatus(int id)
            => s_Scheduled.ContainsKey(id) ? NotificationStatus.Scheduled : NotificationStatus.Unknown;

        public static void CancelAllNotifications() => s_Scheduled.Clear();
    }
}
