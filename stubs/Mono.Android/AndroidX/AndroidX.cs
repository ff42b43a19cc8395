// Stand-in for AndroidX.Core: NotificationCompat.Builder (builds an Android.App.Notification),
// NotificationManagerCompat (posts through the NotificationManager, which prints) and
// TextViewCompat.
using Android.App;
using Android.Content;
using Android.Widget;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const int PriorityMin = -2;
        public const int PriorityLow = -1;
        public const int PriorityDefault = 0;
        public const int PriorityHigh = 1;
        public const int PriorityMax = 2;

        public const int VisibilitySecret = -1;
        public const int VisibilityPrivate = 0;
        public const int VisibilityPublic = 1;

        public class Builder
        {
            readonly Notification _n = new Notification();

            public Builder(Context context, string channelId) => _n.ChannelId = channelId;

            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }

            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }

            public Builder SetContentTitle(string title) { _n.ContentTitle = title; return this; }

            public Builder SetContentText(string text) { _n.ContentText = text; return this; }

            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }

            public Builder SetPriority(int priority) { _n.Priority = priority; return this; }

            public Builder SetVisibility(int visibility) { _n.Visibility = visibility; return this; }

            public Notification Build() => new Notification
            {
                ChannelId = _n.ChannelId,
                AutoCancel = _n.AutoCancel,
                ContentIntent = _n.ContentIntent,
                ContentTitle = _n.ContentTitle,
                ContentText = _n.ContentText,
                SmallIcon = _n.SmallIcon,
                Priority = _n.Priority,
                Visibility = _n.Visibility,
            };
        }
    }

    public sealed class NotificationManagerCompat
    {
        readonly NotificationManager _manager;

        NotificationManagerCompat(NotificationManager manager) => _manager = manager;

        public static NotificationManagerCompat From(Context context) =>
            new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        /// <summary>
        /// Nothing checks POST_NOTIFICATIONS; on Android 13, a notification is not shown without
        /// that permission.
        /// </summary>
        public void Notify(int id, Notification notification) => _manager.Notify(id, notification);

        public void CancelAll() => _manager.CancelAll();
    }
}

namespace AndroidX.Core.Widget
{
    public static class TextViewCompat
    {
        public static void SetAutoSizeTextTypeUniformWithConfiguration(TextView textView, int autoSizeMinTextSize, int autoSizeMaxTextSize, int autoSizeStepGranularity, int unit) =>
            textView.SetAutoSizeTextTypeUniformWithConfiguration(autoSizeMinTextSize, autoSizeMaxTextSize, autoSizeStepGranularity, unit);
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>Android's native HTTP handler; here the .NET handler does the same work.</summary>
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler
    {
    }
}
