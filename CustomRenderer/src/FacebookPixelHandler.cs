/*
 * Forwards a key-value event dictionary to the platform pixel event logger obtained through
 * DependencyService.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace CustomRenderer
{
    public class FacebookPixelHandler
    {
        IFacebookPixelHandler facebookPixelHandler = DependencyService.Get<IFacebookPixelHandler>();

        public void LogEvent(Dictionary<string, string> dict)
        {
            facebookPixelHandler.LogEvent(dict);
        }
    }
}
