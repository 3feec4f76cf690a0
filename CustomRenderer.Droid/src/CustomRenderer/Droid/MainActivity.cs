/*
 * Hosts the Forms app and connects the platform to it. On creation it records the address or
 * "path" extra it was opened with, initializes Xamarin.Essentials and Forms, registers the Android
 * helpers with DependencyService and loads App. Permission results are passed to both Essentials
 * and Plugin.Permissions. Activity results go first to a waiting web-page file input held in
 * FilePathCallback, and otherwise to IntentHelper's video picker.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CustomRenderer.Droid
{
    /// <summary>
    /// Hosts the Forms app. Opened by SplashActivity, by a link in the app's scheme or to the site,
    /// or by a notification.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/MainTheme", Icon = "@drawable/icon", Exported = true,
        ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "customrenderer")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, AutoVerify = true,
        DataSchemes = new[] { "http", "https" }, DataHosts = new[] { "www.shop.example", "shop.example" })]
    public class MainActivity : FormsAppCompatActivity
    {
        public static Context Context;

        /// <summary>
        /// The scheme of the app's own links: customrenderer://ADDRESS.
        /// </summary>
        public string AppScheme = "customrenderer";

        /// <summary>
        /// The address the activity was opened with.
        /// </summary>
        public string AppLinkString;

        /// <summary>
        /// The "path" extra the activity was started with.
        /// </summary>
        public string PushLinkString;

        /// <summary>
        /// The page's file input waiting for the picker's answer.
        /// </summary>
        public IValueCallback FilePathCallback;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // IntentHelper reaches the ContentResolver through this static Context, which points
            // at the most recently created instance.
            Context = this;
            AppLinkString = Intent.DataString;
            PushLinkString = Intent.GetStringExtra("path");

            // Essentials and Forms are set up before any registration and before LoadApplication,
            // because the pages use both (for example Connectivity and Device).
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Registrations come before LoadApplication so that they are in place when App and its
            // pages start running.
            DependencyService.Register<IGalleryHelper, GalleryHelper>();
            DependencyService.Register<IPermissionHelper, PermissionHelper>();
            DependencyService.Register<IDownloader, AndroidDownloader>();
            DependencyService.Register<IMultiDownloader, AndroidMultiDownloader>();
            DependencyService.Register<IVideoShare, NativeShare>();
            DependencyService.Register<IMobileFeature, MobileFeature>();
            DependencyService.Register<IFileHelper, FileHelper>();
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A waiting file input takes any activity result, whatever its request code, so
            // IntentHelper only sees results when no input is waiting.
            if (FilePathCallback != null)
            {
                Android.Net.Uri[] files = null;
                // On cancel, or when no data comes back, the input receives null, which is the
                // WebView's way of saying nothing was picked.
                if (resultCode == Result.Ok && data != null)
                {
                    // Several picked files arrive as ClipData items and a single pick arrives in
                    // Data. For example, three items give a three-element array and a single pick
                    // gives an array of one.
                    files = data.ClipData != null
                        ? Enumerable.Range(0, data.ClipData.ItemCount).Select(i => data.ClipData.GetItemAt(i).Uri).ToArray()
                        : new[] { data.Data };
                }
                FilePathCallback.OnReceiveValue(files);
                // The callback is cleared after use, so the next result goes to IntentHelper
                // unless a new file input sets it again.
                FilePathCallback = null;
                return;
            }
            IntentHelper.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
