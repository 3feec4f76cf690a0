/*
 * Supplies a device identifier kept in a static field and in Application.Current.Properties, plus
 * a helper that appends a public error code to a message.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;


namespace CustomRenderer
{
    public class GlobalModule
    {
        public static class PublicErrorCode
        {
            public static string APP_ERR_DATA_INVALID = "5001";
        }

        private static string deviceUuid;
        public static string GetDeviceUUID()
        {
            // Lookup order is the in-memory cache, then the stored property, then a fresh GUID
            // saved to both.
            if (deviceUuid != null) { return deviceUuid; }
            var savedDeviceUuid = Application.Current.Properties.ContainsKey("DeviceUUID")
                    ? Application.Current.Properties["DeviceUUID"]
                    : null;
            if (savedDeviceUuid != null)
            {
                deviceUuid = savedDeviceUuid.ToString();
                return savedDeviceUuid.ToString();
            }

            var uuid = Guid.NewGuid().ToString();
            deviceUuid = uuid;
            Application.Current.Properties["DeviceUUID"] = uuid;

            return uuid;
        }

        public static string CombineErrorCode(string msg, string publicErrorCode)
        {
            // Example: ("Invalid data", "5001") gives "Invalid data(code 5001)", with no space
            // before the parenthesis.
            return $"{msg}(code {publicErrorCode})";
        }
    }
}
