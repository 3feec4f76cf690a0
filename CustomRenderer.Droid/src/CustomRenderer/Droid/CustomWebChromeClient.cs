/*
 * Handles two WebView requests, pop-up windows and file pickers. OnCreateWindow builds a
 * configured child WebView and hands it back through the transport message. OnShowFileChooser
 * stores the page's callback in MainActivity.FilePathCallback and opens the system content picker.
 * The context passed in must be a MainActivity, because of that cast.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Xamarin.Essentials;

namespace CustomRenderer.Droid
{
    public class CustomWebChromeClient : WebChromeClient
    {
        Context context;
        public CustomWebChromeClient(Context _context)
        {
            context = _context;
        }

        /// <summary>
        /// Returning true tells the WebView a window was made; the new view is nested in the
        /// current one, delivered through WebViewTransport, and the message is sent so the pending
        /// load goes into it. It gets its own CustomWebViewClient, so links follow the same
        /// routing, but only a plain WebChromeClient, so this class handles no further pop-ups or
        /// pickers from it.
        /// </summary>
        public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
        {
            WebView newWebView = new WebView(context);
            newWebView.Settings.JavaScriptEnabled = true;
            newWebView.Settings.SetSupportZoom(true);
            newWebView.Settings.BuiltInZoomControls = true;
            newWebView.Settings.SetPluginState(WebSettings.PluginState.On);
            newWebView.Settings.SetSupportMultipleWindows(true);
            view.AddView(newWebView); // add it to the view so it can pop-up
            ((WebView.WebViewTransport)resultMsg.Obj).WebView = newWebView;
            resultMsg.SendToTarget();
            newWebView.SetWebViewClient(new CustomWebViewClient(context));
            newWebView.SetWebChromeClient(new WebChromeClient());
            return true; // make sure this returns true
        }

        /// <summary>
        /// Creates an empty .jpg in the public Pictures folder named "JPEG_" plus a yyyyMMdd_HHmmss
        /// timestamp; CreateTempFile adds a unique part before the suffix.
        /// </summary>
        private Java.IO.File createImageFile()
        {
            var timeStamp = new Java.Text.SimpleDateFormat("yyyyMMdd_HHmmss").Format(new Java.Util.Date());
            string imageFile = "JPEG_" + timeStamp + "_";
            var storageDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);
            return Java.IO.File.CreateTempFile(
                imageFile,  /* prefix */
                ".jpg",         /* suffix */
             storageDir);
        }

        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            ((MainActivity)context).FilePathCallback = filePathCallback;
            // Multiple selection is allowed only when no accept type mentions image/ or video/;
            // ["application/pdf"] allows it, ["image/png", ".pdf"] does not.
            bool canMultipleFile = true;

            string[] acceptTypes = fileChooserParams.GetAcceptTypes();
            if (acceptTypes.Length == 0)
            {
                // An empty accept list is treated as images, which turns multiple selection off.
                acceptTypes = new string[] { "image/*" };
            }

            for (int i = 0; i < acceptTypes.Length; i++)
            {
                if (acceptTypes[i].ToLower().Contains("image/") || acceptTypes[i].ToLower().Contains("video/"))
                {
                    canMultipleFile = false;
                    break;
                }
            }

            var intent = new Intent(Intent.ActionGetContent);
            intent.AddCategory(Intent.CategoryOpenable);
            // The picker offers every type; the accept types only decide multi-select.
            intent.SetType("*/*");
            intent.PutExtra(Intent.ExtraAllowMultiple, canMultipleFile);

            var activity = Platform.CurrentActivity;
            try
            {
                activity.StartActivityForResult(intent, 0);
                return true;
            }
            catch (System.Exception)
            {
                // If no activity can handle the picker, an alert message is sent and false tells
                // the WebView no chooser was shown.
                Xamarin.Forms.MessagingCenter.Send<object, string>(new object(), "DisplayAlert", "ERR_NOT_SUPPORTED_FUNCTION");
                return false;
            }
        }
    }
}
