// Stand-in for Xamarin.Essentials' device side: the current activity, the network, the device's
// platform and version (from the phone's API level), and the share sheet (printed).
using System;
using System.IO;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity => Phone.Foreground;
        public static Android.Content.Context AppContext { get; private set; }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) => AppContext ??= activity;

        // Xamarin.Essentials asks for no permission of its own here, so no request waits for these.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet,
    }

    public static class Connectivity
    {
        /// <summary>
        /// Only None or Internet come back here; Xamarin.Essentials can also report Unknown, Local
        /// or ConstrainedInternet from the network's state.
        /// </summary>
        public static NetworkAccess NetworkAccess => Phone.Offline ? NetworkAccess.None : NetworkAccess.Internet;
    }

    public enum DevicePlatform
    {
        Android,
        iOS,
    }

    public enum DeviceIdiom
    {
        Phone,
        Tablet,
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        /// <summary>
        /// Fixed in this stub; Xamarin.Essentials reports Tablet and other idioms from the device.
        /// </summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static Version Version => Version.Parse(Phone.AndroidVersion.Contains('.') ? Phone.AndroidVersion : Phone.AndroidVersion + ".0");
    }

    public class ShareTextRequest
    {
        public string Uri { get; set; }
        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public ShareFile File { get; set; }
        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Phone.Print("share sheet " + request.Uri);
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            var path = request.File.FullPath;
            Phone.Print($"share sheet file {path} ({new FileInfo(path).Length} bytes)");
            return Task.CompletedTask;
        }
    }
}
