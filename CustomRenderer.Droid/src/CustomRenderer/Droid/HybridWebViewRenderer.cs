/*
 * Renders the shared HybridWebView on Android as a native WebView wired for two-way calls with
 * page scripts. When an element is attached, the renderer tags the user agent and installs three
 * things: a client that injects a script after each page load, a chrome client and a "jsBridge"
 * object. It then picks the start URL from a stored deep link, an app link or a push link, falling
 * back to the element's own Uri. Page scripts call back through JSBridge into the element's
 * InvokeAction, and JavascriptWebViewClient reports address changes and hands non-web schemes and
 * external links to other apps.
 */
using System;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Java.Interop;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Webkit;
using CustomRenderer;
using CustomRenderer.Droid;
using Android.Graphics;
using System.Net;
using Activity = Android.App.Activity;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]

namespace CustomRenderer.Droid
{
    public class HybridWebViewRenderer : WebViewRenderer
    {
        private Context _context;

        private string JavascriptFunction
        {
            get
            {
                // Defines invokeCSharpAction as a wrapper around the jsBridge interface, plus
                // getAvaliableMethod, which lists feature flags, and getPlatform.
                string jsFunction = "function invokeCSharpAction(data){jsBridge.invokeAction(data);}; function getAvaliableMethod(){return{'download':true, 'download_multi':true,'convertmp4':true,'linkshare':true, 'linkshare_v2':true,'videoshare':true,'IAP':true,'IAP_v2':true,'line_login':true,'fb_analytics':true,'pixel_analytics':true,'adjust_analytics':true,'review':true,'apppush':true,'appgallery':true, 'subscription':true}}; function getPlatform() { return 'android' };";

                // On Android 9 and lower the 'videoshare' key becomes 'none', so a page checking
                // for it finds it missing.
                if (Build.VERSION.SdkInt <= BuildVersionCodes.P)
                {
                    jsFunction = jsFunction.Replace("videoshare", "none");
                }
                
                return jsFunction;
            }
        }
        
        public HybridWebViewRenderer(Context context) :  base (context)
        {
            this._context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            string userAgent = Control.Settings.UserAgentString;
            // Every "wv" substring is removed, not only the webview token. Without any "wv", the
            // whole string is replaced by a fixed mobile browser string, and either way "
            // VM_ANDROID_APP" is appended next.
            if (userAgent.Contains("wv"))
            {
                Control.Settings.UserAgentString = userAgent.Replace("wv", "");
            }
            else
            {
                Control.Settings.UserAgentString = "Mozilla/5.0 (Linux; Android 5.0.2; SM-G920T Build/LRX22G) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/43.0.2357.78 Mobile Safari/537.36";
            }
            
            Control.Settings.UserAgentString += " VM_ANDROID_APP";

            if (e.OldElement != null)
            {
                // Detaches the bridge before cleaning up the old element, so page scripts can no
                // longer reach it.
                Control.RemoveJavascriptInterface("jsBridge");

                var hybridWebView = (HybridWebView)e.OldElement;
                hybridWebView.Cleanup();
            }

            if (e.NewElement != null)
            {
                // Without internet access at this moment, the clients, the bridge and the start
                // URL are never set, and nothing is loaded.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // The prefix turns the helper functions into the script that the client
                    // evaluates after every finished page.
                    JavascriptWebViewClient client = new JavascriptWebViewClient("javascript: " + JavascriptFunction, this._context);
                    client.AddressChanged += Client_AddressChanged;
                    
                    Control.Settings.SetSupportMultipleWindows(true);
                    Control.Settings.MediaPlaybackRequiresUserGesture = false;
                    Control.SetWebViewClient(client);
                    Control.SetWebChromeClient(new CustomWebChromeClient(this._context));
                    Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");

                    // These casts assume the context is a MainActivity.
                    var appLink = ((MainActivity)this._context).AppLinkString;
                    var pushLink = ((MainActivity)this._context).PushLinkString;
                    string uri = ((HybridWebView)Element).Uri;
                    
                    // Sources are tried in this order: stored deep link, app link, push link. Only
                    // the first one present is checked, so a stored deep link that fails IsSiteUrl
                    // leaves the element's Uri in place even when an app link exists.
                    if (Application.Current.Properties.ContainsKey("DeepLinkURL"))
                    {
                        string deepLink = Application.Current.Properties["DeepLinkURL"] as string;
                        if (IsSiteUrl(deepLink))
                        {
                            uri = deepLink.Replace("https://www.", "https://");
                        }
                    }
                    else if (appLink != null)
                    {
                        if (appLink.StartsWith(((MainActivity)_context).AppScheme))
                        {
                            // The extra 3 characters skip the "://" after the scheme, leaving
                            // whatever follows, such as a full http address, as the path.
                            string path = appLink.Substring(((MainActivity)_context).AppScheme.Length + 3); //슬래시까지 제거

                            if (path.StartsWith("http") && IsSiteUrl(path))
                            {
                                uri = path;
                            }
                        }
                        else if (IsSiteUrl(appLink))
                        {
                            uri = appLink.Replace("https://www.", "https://");
                        }
                    }
                    else if (!string.IsNullOrEmpty(pushLink) && pushLink.StartsWith("http") && IsSiteUrl(pushLink))
                    {
                        uri = pushLink.Replace("https://www.", "https://");
                    }

                    Control.LoadUrl(uri);

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                    {
                        Control.SetLayerType(LayerType.Hardware, null);
                    }
                    else
                    {
                        Control.SetLayerType(LayerType.Software, null);
                    }
                }
            }
        }

        /// <summary>
        /// True only for an absolute http or https URL whose host matches, ignoring case, the host
        /// of the element's Uri or WWWUri. Null, relative or other-scheme input gives false.
        /// </summary>
        private bool IsSiteUrl(string url)
        {
            var hybridWebView = (HybridWebView)Element;
            if (!System.Uri.TryCreate(url, UriKind.Absolute, out System.Uri target)
                || (target.Scheme != "http" && target.Scheme != "https"))
            {
                return false;
            }
            return HasSameHost(target, hybridWebView.Uri) || HasSameHost(target, hybridWebView.WWWUri);
        }

        /// <summary>
        /// A base URL that does not parse as absolute never matches.
        /// </summary>
        private static bool HasSameHost(System.Uri target, string baseUrl)
        {
            return System.Uri.TryCreate(baseUrl, UriKind.Absolute, out System.Uri baseUri)
                && string.Equals(target.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Raised on history updates. It copies the address and the back/forward state onto the
        /// element so shared code can follow navigation, and does nothing once the element or
        /// native view is gone.
        /// </summary>
        private void Client_AddressChanged(string url)
        {
            HybridWebView hybrid = Element as HybridWebView;

            if(hybrid != null && Control != null)
            {
                hybrid.CustomCurrentUrl = url;
                hybrid.CustomCanGoBack = Control.CanGoBack();
                hybrid.CustomCanGoForward = Control.CanGoForward();
            }
        }
    }

    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Held weakly so the Java-side bridge does not keep a renderer alive. Calls made after the
        /// renderer is collected are dropped.
        /// </summary>
        readonly System.WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

        public JSBridge(HybridWebViewRenderer hybridRenderer)
        {
            hybridWebViewRenderer = new System.WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        [JavascriptInterface]
        [Export("invokeAction")]

        public void InvokeAction(string data)
        {
            HybridWebViewRenderer hybridRenderer;

            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                ((HybridWebView)hybridRenderer.Element).InvokeAction(data);
            }
        }
    }

    public class JavascriptWebViewClient : WebViewClient
    {
        string _javascript;

        Context _context;

        public JavascriptWebViewClient(string javascript, Context context)
        {
            _javascript = javascript;
            _context = context;
        }

        public delegate void AddressChangedEventHandler(string url);
        public event AddressChangedEventHandler AddressChanged;

        /// <summary>
        /// Runs after every page, so the helper functions exist on each newly loaded document.
        /// </summary>
        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            view.EvaluateJavascript(_javascript, null);
        }

        public override void DoUpdateVisitedHistory(Android.Webkit.WebView view, string url, bool isReload)
        {
            base.DoUpdateVisitedHistory(view, url, isReload);
            AddressChanged?.Invoke(url);
        }

        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
        {
            string stringUrl = request.Url.ToString();
            System.Console.WriteLine("ShouldOverrideUrlLoading : " +stringUrl);
            // Anything other than http, https, javascript or about is treated as an intent or app
            // scheme and handed to another app.
            if (!(stringUrl.StartsWith("http://") || stringUrl.StartsWith("https://") || stringUrl.StartsWith("javascript:") || stringUrl.StartsWith("about:")))
            {
                Intent intent = null;

                try
                {
                    // A malformed address raises URISyntaxException, and returning false lets the
                    // WebView load it itself.
                    intent = Intent.ParseUri(stringUrl, IntentUriType.Scheme);
                    
                    // An intent address without a data part has nothing to view, so it takes the
                    // same way as an app that is not installed.
                    Android.Net.Uri uri = Android.Net.Uri.Parse(intent.DataString ?? throw new ActivityNotFoundException(stringUrl));
                    _context.StartActivity(new Intent(Intent.ActionView, uri));
                    return true;
                }
                catch (Java.Net.URISyntaxException)
                {
                    return false;
                }
                catch (ActivityNotFoundException)
                {
                    if (intent == null)
                        return false;

                    // When no app can handle the intent, a known payment scheme opens its store
                    // page first. Otherwise the intent's own package is used if it names one, and
                    // failing that the WebView keeps the address.
                    if (HandleNotFoundPaymentScheme(intent.Scheme))
                        return true;

                    // Try starting market app if package name is available in the intent
                    string packageName = intent.Package;
                    if (packageName != null)
                    {
                        _context.StartActivity(new Intent(Intent.ActionView, 
                            Android.Net.Uri.Parse("market://details?id=" + packageName)));
                        return true;
                    }

                    return false;
                }
            }
            else
            {
                // Web addresses stay in the WebView unless ExternalURLInterface marks them
                // external, in which case they open in another app.
                if (ExternalURLInterface.IsExternalURL(stringUrl))
                {
                    _context.StartActivity(new Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(stringUrl)));
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Compares the scheme with the two PaymentScheme constants and opens the store page of the
        /// matching package. Returns false for any other scheme.
        /// </summary>
        protected bool HandleNotFoundPaymentScheme(string scheme)
        {
            if (PaymentScheme.ISP.Equals(scheme))
            {
                _context.StartActivity(new Intent(Intent.ActionView,
                    Android.Net.Uri.Parse("market://details?id=" + PaymentScheme.PACKAGE_ISP)));
                return true;
            }

            if (PaymentScheme.BANKPAY.Equals(scheme))
            {
                _context.StartActivity(new Intent(Intent.ActionView,
                    Android.Net.Uri.Parse("market://details?id=" + PaymentScheme.PACKAGE_BANKPAY)));
                return true;
            }

            return false;
        }
    }
}
