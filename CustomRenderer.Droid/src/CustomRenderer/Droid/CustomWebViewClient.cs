/*
 * Routes link navigations. URLs that ExternalURLInterface.IsExternalURL flags are handed to
 * another app through an ACTION_VIEW intent, and all others load in the same WebView.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using CustomRenderer;
using CustomRenderer.Droid;
using Java.Net;

namespace CustomRenderer.Droid
{
    public class CustomWebViewClient : WebViewClient
    {
        Context context;
        public CustomWebViewClient(Context _context)
        {
            context = _context;
        }

        /// <summary>
        /// Returns true in both cases, so the WebView never navigates on its own; internal URLs are
        /// loaded explicitly.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var url = request.Url.ToString();
            System.Console.WriteLine("ShouldOverrideUrlLoading : " + url);
            if (ExternalURLInterface.IsExternalURL(url))
            {
                context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
                return true;
            }
            view.LoadUrl(request.Url.ToString());
            return true;
        }
    }
}
