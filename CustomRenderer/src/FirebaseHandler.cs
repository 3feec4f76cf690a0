/*
 * Wraps a platform analytics and messaging service. Events are forwarded as given, and the
 * messaging token is paired with the device ID and pushed to the web page.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CustomRenderer
{
    public class FirebaseHandler
    {
        private HybridWebViewPage page;

        IFirebaseHandler firebaseHandler = DependencyService.Get<IFirebaseHandler>();

        public FirebaseHandler(HybridWebViewPage page)
        {
            this.page = page;
        }

        public void LogEvent(Dictionary<string, string> dict)
        {
            firebaseHandler.LogEvent(dict);
        }

        public void RegisterToken()
        {
            var fcmToken = firebaseHandler.GetFCMToken();
            var deviceId = GlobalModule.GetDeviceUUID();
            // If either value is null, nothing is sent. SerializeObject turns each value into a
            // quoted, escaped JavaScript string literal.
            if(fcmToken != null && deviceId != null)
            {
                page.Eval("window.evalFromCSharp('register_fcmtoken', { 'deviceId': " + JsonConvert.SerializeObject(deviceId) + ", 'fcmToken': " + JsonConvert.SerializeObject(fcmToken) + " })");
            }
        }
    }
}
