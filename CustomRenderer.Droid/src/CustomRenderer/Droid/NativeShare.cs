/*
 * Hands a video to another app for sharing to Facebook Reels, Facebook Stories, Instagram Stories
 * or YouTube. The URI overload casts the object from shared code to an Android URI and dispatches
 * on the share type to one helper. Each helper builds an intent for its target and starts it from
 * the current activity. Problems surface as "DisplayAlert" messages with an error key, and
 * unexpected exceptions also go out as "SendErrorLog".
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Media;
using Android.Provider;
using Android.Content.PM;
using Xamarin.Essentials;

namespace CustomRenderer.Droid
{
    public class NativeShare : IVideoShare
    {
        /// <summary>
        /// Sharing by URL string is not done on this platform; it only raises the not-supported
        /// alert.
        /// </summary>
        public void VideoShare(EShareType shareType, string videoUrl)
        {
            Xamarin.Forms.MessagingCenter.Send(new object(), "DisplayAlert", "ERR_NOT_SUPPORTED_FUNCTION");
        }

        public void VideoShare(EShareType shareType, object nativeUri)
        {
            try
            {
                string appId = "YOUR_FACEBOOK_APP_ID";
                // The as cast yields null for any object that is not an Android URI, and that null
                // goes into the intent unchanged.
                var mediaUri = nativeUri as Android.Net.Uri;

                switch (shareType)
                {
                    case EShareType.FacebookReels:
                        ShareFacebookReels(appId, mediaUri);
                        break;
                    case EShareType.FacebookStory:
                        ShareFacebookStory(appId, mediaUri);
                        break;
                    case EShareType.InstagramStory:
                        ShareInstagramStory(appId, mediaUri);
                        break;
                    case EShareType.YoutubeVideo:
                        ShareYoutubeVideo(mediaUri);
                        break;
                    default:
                        // Share types without a helper get the same not-supported alert as the
                        // string overload.
                        Xamarin.Forms.MessagingCenter.Send(new object(), "DisplayAlert", "ERR_NOT_SUPPORTED_FUNCTION");
                        break;
                }
            }
            catch (System.Exception e)
            {
                Xamarin.Forms.MessagingCenter.Send(new object(), "DisplayAlert", "ERR_EXCEPTION");
                Xamarin.Forms.MessagingCenter.Send(new object(), "SendErrorLog", e.Message);
            }
        }

        private void ShareFacebookReels(string appId, Android.Net.Uri videoAssetUri)
        {
            // The app id goes in as an intent extra and the video as data with type video/mp4.
            Intent intent = new Intent("com.facebook.reels.SHARE_TO_REEL");
            intent.PutExtra("com.facebook.platform.extra.APPLICATION_ID", appId);

            intent.SetDataAndType(videoAssetUri, "video/mp4");
            // Grants the receiving app read access to the content URI; SetFlags replaces any flags
            // the intent already had.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);

            var currActivity = Xamarin.Essentials.Platform.CurrentActivity;
            
            try
            {
                // A failure to start, such as no installed app handling the action, is caught here
                // and shows a Facebook-specific alert instead of reaching the outer catch.
                currActivity.StartActivityForResult(intent, 0);
            }
            catch (System.Exception)
            {
                Xamarin.Forms.MessagingCenter.Send(new object(), "DisplayAlert", "ERR_FACEBOOK_SHARE");
            }
        }

        private void ShareFacebookStory(string appId, Android.Net.Uri videoAssetUri)
        {
            Intent intent = new Intent("com.facebook.stories.ADD_TO_STORY");
            intent.PutExtra("com.facebook.platform.extra.APPLICATION_ID", appId);

            intent.SetDataAndType(videoAssetUri, "video/mp4");
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);

            var currActivity = Xamarin.Essentials.Platform.CurrentActivity;

            try
            {
                currActivity.StartActivityForResult(intent, 0);
            }
            catch (System.Exception)
            {
                Xamarin.Forms.MessagingCenter.Send(new object(), "DisplayAlert", "ERR_FACEBOOK_SHARE");
            }
        }

        private void ShareInstagramStory(string appId, Android.Net.Uri videoAssetUri)
        {
            Intent intent = new Intent("com.instagram.share.ADD_TO_STORY");
            // Instagram reads the app id from the source_application extra rather than the
            // Facebook extra key.
            intent.PutExtra("source_application", appId);

            intent.SetDataAndType(videoAssetUri, "video/mp4");
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);

            var currActivity = Xamarin.Essentials.Platform.CurrentActivity;

            try
            {
                currActivity.StartActivityForResult(intent, 0);
            }
            catch (System.Exception)
            {
                Xamarin.Forms.MessagingCenter.Send(new object(), "DisplayAlert", "ERR_INSTAGRAM_SHARE");
            }
        }

        private void ShareYoutubeVideo(Android.Net.Uri videoAssetUri)
        {
            // YouTube uses a plain send intent limited to its package, with the video in the
            // stream extra rather than the intent data.
            Intent intent = new Intent(Intent.ActionSend);
            intent.SetPackage("com.google.android.youtube");
            intent.SetType("video/mp4");
            intent.PutExtra(Intent.ExtraStream, videoAssetUri);
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);

            var currActivity = Xamarin.Essentials.Platform.CurrentActivity;

            try
            {
                currActivity.StartActivityForResult(intent, 0);
            }
            catch (System.Exception)
            {
                Xamarin.Forms.MessagingCenter.Send(new object(), "DisplayAlert", "ERR_YOUTUBE_SHARE");
            }
        }
    }
}
