/*
 * Checks a set of Android runtime permissions for the current activity and reports whether all of
 * them are granted.
 */
using AndroidX.Core.Content;
using AndroidX.Core.App;
using Xamarin.Essentials;
using Android.OS;

namespace CustomRenderer.Droid
{
    public class PermissionHelper : IPermissionHelper
    {
        /// <summary>
        /// Returns true only if every permission ends up granted, and an empty array gives true.
        /// For each missing permission on versions above Android 12L, the whole array is requested
        /// again with request code 101 before the permission is rechecked.
        /// </summary>
        public bool CheckPermission(string[] permissions)
        {
            bool result = true;

            foreach (var permission in permissions)
            {
                var curPermission = ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity, permission);


                if (curPermission != Android.Content.PM.Permission.Granted && Build.VERSION.SdkInt > BuildVersionCodes.SV2)
                {
                    ActivityCompat.RequestPermissions(Xamarin.Essentials.Platform.CurrentActivity, permissions, 101);
                    curPermission = ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity, permission);
                }

                if (curPermission != Android.Content.PM.Permission.Granted)
                {
                    result = false;
                }
            }

            return result;
        }
    }
}
