/*
 * Launch screen that plays a bundled video once per process, then opens MainActivity and closes
 * itself. While the video plays, it asks Firebase Dynamic Links for a link in the launching
 * intent. If that link has arrived by the end, it becomes the main screen's data; otherwise a
 * "path" extra from a notification is used.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using System;
using Firebase.DynamicLinks;
using Android.Net;

namespace CustomRenderer.Droid
{
    [Activity(Theme = "@style/MainTheme", MainLauncher = true, Label = "@string/app_name",
     Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, Exported = true)]
    public class SplashActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Static, so later launches in the same process skip the video and go straight on.
        /// </summary>
        private static bool isLaunched = false;
        Android.Widget.VideoView videoView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if(isLaunched)
            {
                Completion(null, null);
                return;
            }

            SetContentView(Resource.Layout.activity_splash);
            videoView = this.FindViewById<Android.Widget.VideoView>(Resource.Id.videoView);
            Android.Net.Uri videoPath = Android.Net.Uri.Parse("android.resource://" + this.PackageName + "/" + Resource.Raw.splash_mov);
            videoView.SetVideoURI(videoPath);
            videoView.SetZOrderOnTop(true);
            videoView.Completion += Completion;
            videoView.Start();

            FirebaseDynamicLinks.Instance.GetDynamicLink(Intent).AddOnSuccessListener(new OnSuccessListener());
        }

        void Completion(object sender, EventArgs e)
        {
            // Stops MainActivity from being started twice if completion fires while this activity
            // is already closing.
            if (IsFinishing)
                return;

            Intent intent = new Intent(this, typeof(MainActivity));

            // The install link takes priority over a notification path. With neither, MainActivity
            // starts without data.
            if (OnSuccessListener.installLink != null)
            {
                intent.SetData(Android.Net.Uri.Parse(OnSuccessListener.installLink));
            }
            else
            {    //Notification 통해 실행시 meassage keys & value pairs
                if (Intent.Extras != null)
                {
                    foreach (var key in Intent.Extras.KeySet())
                    {
                        var value = Intent.Extras.GetString(key);
                        
                        if (key == "path")
                        {
                            intent.SetData(Android.Net.Uri.Parse(value));
                        }
                    }
                }
            }

            StartActivity(intent);
            Finish();

            // Set only after the first hand-off, so the video plays on the first launch of each
            // process.
            isLaunched = true;
        }
    }
}
