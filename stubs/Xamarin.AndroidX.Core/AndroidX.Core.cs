// Stand-in for AndroidX Core (Xamarin.AndroidX.Core): NotificationCompat.Builder fills an Android.App.Notification,
// NotificationManagerCompat posts through the context's NotificationManager, ContextCompat reads resource colors.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public abstract class Style
        {
            internal abstract void Apply(Notification notification);
        }

        public class BigTextStyle : Style
        {
            string _bigText;

            public BigTextStyle BigText(string cs)
            {
                _bigText = cs;
                return this;
            }

            internal override void Apply(Notification notification) => notification.BigText = _bigText;
        }

        public class Builder
        {
            readonly Notification _notification = new Notification();
            Style _style;

            /// <summary>
            /// This stub ignores the context, whereas the real builder keeps it.
            /// </summary>
            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetColor(int argb) { _notification.Color = argb; return this; }
            public Builder SetContentTitle(string title) { _notification.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _notification.ContentText = text; return this; }
            public Builder SetStyle(Style style) { _style = style; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }

            public Notification Build()
            {
                _style?.Apply(_notification);
                return _notification;
            }
        }
    }

    public sealed class NotificationManagerCompat
    {
        readonly NotificationManager _manager;

        NotificationManagerCompat(NotificationManager manager)
        {
            _manager = manager;
        }

        public static NotificationManagerCompat From(Context context)
            => new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public void Notify(int id, Notification notification) => _manager.Notify(id, notification);

        public bool AreNotificationsEnabled() => _manager.AreNotificationsEnabled();
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// In this stub the color always comes from Resources.GetColor without the context's theme,
        /// whereas ContextCompat uses Context.getColor on API 23 and later, which applies the
        /// theme.
        /// </summary>
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
    }
}
