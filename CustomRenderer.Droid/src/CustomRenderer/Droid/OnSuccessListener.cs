/*
 * Stores the link from a resolved dynamic link in a static field that the splash screen reads when
 * it opens the main screen. A result without a link leaves the field unchanged.
 */
using Android.Gms.Tasks;
using Firebase.DynamicLinks;
using System;
namespace CustomRenderer.Droid
{
    public class OnSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        public static string installLink = null;

        public void OnSuccess(Java.Lang.Object result)
        {
            if (result is PendingDynamicLinkData data)
            {
                if (data.Link != null)
                {
                    installLink = data.Link.ToString();
                }
            }
        }
    }
}
