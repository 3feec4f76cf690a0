/*
 * Checks photo, video and storage read permission before media features run, and requests it when
 * it is missing. The generic CheckPermission asks the Permissions plugin for the current status
 * and prompts the user only if it is not already granted. CheckPhotoStoragePermission picks the
 * check by platform: Android with a major version above 12 goes through the injected
 * IPermissionHelper with the READ_MEDIA_* names, older Android uses the plugin storage permission,
 * and iOS uses the photos permission.
 */
using System;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace CustomRenderer
{
    public class PermissionManager
    {
        public static async Task<bool> CheckPermission<T>() where T : Plugin.Permissions.BasePermission, new()
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<T>();
            // Prompting only when the status is not Granted avoids a dialog on every call, and the
            // request result replaces the checked status.
            if (status != PermissionStatus.Granted)
                status = await CrossPermissions.Current.RequestPermissionAsync<T>();

            return status == PermissionStatus.Granted;
        }

        #region Public Method
        /// <summary>
        /// 사진 음성 외부저장소 공통 체크
        /// 
        /// </summary>
        /// <param name="notGrantedCallback">권한 요청 거부 했을때 동작</param>
        public static async Task<bool> CheckPhotoStoragePermission(Action notGrantedCallback = null)
        {
            // Stays false on any platform other than Android or iOS, so the callback runs there
            // too.
            bool granted = false;

            if (Device.RuntimePlatform == Device.Android)
            {
                // A major version of 13 or higher uses the granular media permissions; 12 and
                // below fall through to the plugin storage permission.
                if (DeviceInfo.Version.Major > 12)
                    granted = permissionHelper.CheckPermission(new string[] { "android.permission.READ_MEDIA_IMAGES", "android.permission.READ_MEDIA_VIDEO", "android.permission.READ_MEDIA_AUDIO" });
                else
                    granted = await CheckPermission<Plugin.Permissions.StoragePermission>();
            }

            if (Device.RuntimePlatform == Device.iOS) granted = await CheckPermission<Plugin.Permissions.PhotosPermission>();

            // The callback runs on both a denial and an unsupported platform, before false is
            // returned.
            if (!granted) notGrantedCallback?.Invoke();

            return granted;
        }

        /// <summary>
        /// Resolved through DependencyService when the class's static fields are initialized; only
        /// the Android path for versions above 12 uses it.
        /// </summary>
        public static IPermissionHelper permissionHelper = DependencyService.Get<IPermissionHelper>();

        #endregion
    }
}
