/*
 * Receives Firebase push messages as an exported service and shows each one as a system
 * notification. OnCreate registers the channel, on API 26 and above, that every notification uses.
 * OnMessageReceived posts "push_received", builds the notification from the title, body and
 * optional image, adds a tap action that opens SplashActivity with the "path" data value, and
 * posts it. Errors are sent as "SendErrorLog" messages and never thrown.
 */
using System;
using System.Net;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;
using CustomRenderer.Droid;
using Firebase.Messaging;
using Xamarin.Forms;

namespace FCMClient
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        // Used both to create the channel and to build each notification, so the two must match.
        const string CHANNEL_ID = "3276";

        /// <summary>
        /// Create instance of notification channel.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            // Channels exist only from API 26; below that the builder's channel id has no effect.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                string name = "VIDEOMONSTER CHANNEL";
                string description = "VIDEOMONSTER CHANNEL";
                var channel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.Max)
                {
                    Description = description
                };

                var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }

        /// <summary>
        /// Called when message is received.
        /// </summary>
        /// <param name="message">Message from the firebase.</param>
        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                // Sent before the notification is built, so listeners learn of the push even if
                // building fails.
                MessagingCenter.Send<object, string>(this, "push_received", null);

                // A small icon is required for the notification to be posted.
                var builder = new NotificationCompat.Builder(this, CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.icon);

                var notification = message.GetNotification();
                if (notification != null)
                {
                    if (notification.Title != null)
                        builder.SetContentTitle(notification.Title);

                    if (notification.Body != null)
                        builder.SetContentText(notification.Body);

                    if (notification.ImageUrl != null)
                    {
                        // This blocks until the image is downloaded. A download error leaves the
                        // notification without its picture.
                        try
                        {
                            Bitmap bitmap = GetBitmapFromUrl(notification.ImageUrl.ToString());
                            builder.SetStyle(new NotificationCompat.BigPictureStyle().BigPicture(bitmap));
                        }
                        catch (Exception e)
                        {
                            MessagingCenter.Send<object, string>(this, "SendErrorLog", e.Message);
                        }
                    }
                }

                // Only messages with a "path" data entry get a tap action; others show without
                // one.
                if (message.Data.ContainsKey("path"))
                {
                    var path = message.Data["path"];
                    // Built with the static MainActivity.Context rather than the service.
                    Intent intent = new Intent(MainActivity.Context, typeof(SplashActivity));
                    intent.PutExtra("path", path);
                    // SingleTop with ClearTop reuses an existing SplashActivity at the top instead
                    // of stacking a new one.
                    intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
                    var flag = PendingIntentFlags.OneShot;
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                    {
                        // From API 31 every PendingIntent must declare mutability, so Immutable
                        // replaces OneShot there.
                        flag = PendingIntentFlags.Immutable;
                    }
                    // Ticks / TicksPerMillisecond gives milliseconds, and the int cast
                    // keeps the low 32 bits. Each notification gets its own request code, so its
                    // PendingIntent keeps its own path extra.
                    builder.SetContentIntent(PendingIntent.GetActivity(MainActivity.Context, (int)(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond), intent, flag));
                }

                var finalNotification = builder.Build();
                // AutoCancel removes the notification when tapped; the id posted below uses the
                // same millisecond formula, so messages arriving in different milliseconds show as
                // separate notifications.
                finalNotification.Flags |= NotificationFlags.AutoCancel;

                (GetSystemService(NotificationService) as NotificationManager).Notify((int)(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond), finalNotification);
            }
            catch (Exception e)
            {
                // Any other error drops the notification after logging its message.
                MessagingCenter.Send<object, string>(this, "SendErrorLog", e.Message);
            }
        }

        /// <summary>
        /// Fetch image from url and set in notification.
        /// </summary>
        /// <param name="url">URL of the image.</param>
        public Bitmap GetBitmapFromUrl(string url)
        {
            Bitmap imageBitmap = null;
            using (WebClient webClient = new WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }
            return imageBitmap;
        }
    }
}
