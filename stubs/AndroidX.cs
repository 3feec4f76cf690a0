// Stand-in for AndroidX's compat helpers (AndroidX.Core.App, AndroidX.Core.Content): permissions
// answered by the phone, notifications shown by it.
using Stubs;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Context and permission are ignored: one phone-wide switch answers every permission,
        /// whereas AndroidX checks the named one.
        /// </summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission) =>
            Phone.DenyPermissions ? Android.Content.PM.Permission.Denied : Android.Content.PM.Permission.Granted;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            Phone.RequestPermissions(activity, permissions, requestCode);
    }

    public static class NotificationCompat
    {
        public class Style : Java.Lang.Object
        {
        }

        public class BigPictureStyle : Style
        {
            public Android.Graphics.Bitmap Picture;

            public BigPictureStyle BigPicture(Android.Graphics.Bitmap bitmap)
            {
                Picture = bitmap;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification notification = new Android.App.Notification();

            public Builder(Android.Content.Context context, string channelId) { notification.ChannelId = channelId; }

            /// <summary>
            /// The icon is dropped here, unlike AndroidX, which sets it.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetStyle(Style style) { notification.Picture = (style as BigPictureStyle)?.Picture; return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Android.App.Notification Build() => notification;
        }
    }
}
