// Stand-in for Android.App.Notification, NotificationManager, NotificationChannel and
// PendingIntent: the status bar is standard output, so a posted notification is printed.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public class Notification
    {
        internal string ChannelId;
        internal string ContentTitle;
        internal string ContentText;
        internal int SmallIcon;
        internal int Priority;
        internal int Visibility;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;

        public override string ToString() => string.IsNullOrEmpty(ContentText) ? ContentTitle : ContentTitle + ": " + ContentText;
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        internal string Id { get; }

        internal string Name { get; }

        internal NotificationImportance Importance { get; }

        public string Description { get; set; }
    }

    public sealed class NotificationManager
    {
        readonly object _lock = new object();
        readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, Notification> _shown = new Dictionary<int, Notification>();

        internal NotificationManager()
        {
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_lock)
                _channels[channel.Id] = channel;
        }

        /// <summary>Shows (prints) the notification, unless the same one is already shown under
        /// that id; from Android 8 one whose channel was never created is dropped.</summary>
        public void Notify(int id, Notification notification)
        {
            lock (_lock)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && (notification.ChannelId == null || !_channels.ContainsKey(notification.ChannelId)))
                {
                    Console.WriteLine($"[notification {id}] dropped: no channel \"{notification.ChannelId}\"");
                    return;
                }
                // An identical notification under the same id prints nothing again here; Android
                // replaces it and posts it anew.
                if (_shown.TryGetValue(id, out var shown) && shown.ToString() == notification.ToString())
                    return;
                _shown[id] = notification;
            }
            Console.WriteLine($"[notification {id}] {notification}");
        }

        public void CancelAll()
        {
            int[] ids;
            lock (_lock)
            {
                ids = new int[_shown.Count];
                _shown.Keys.CopyTo(ids, 0);
                _shown.Clear();
            }
            foreach (var id in ids)
                Console.WriteLine($"[notification {id}] removed");
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728,
        Immutable = 67108864,
        Mutable = 33554432,
    }

    public sealed class PendingIntent
    {
        PendingIntent(Intent intent, PendingIntentFlags flags)
        {
            Intent = intent;
            Flags = flags;
        }

        internal Intent Intent { get; }

        internal PendingIntentFlags Flags { get; }

        /// <summary>
        /// Flags and requestCode are not checked here; from Android 12, Android throws when neither
        /// Immutable nor Mutable is set.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, flags);
    }
}
