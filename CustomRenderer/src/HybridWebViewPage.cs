/*
 * Builds the page that holds the site's HybridWebView and bridges the site's script to the native
 * helpers. Each message from the page arrives as JSON text through the view's registered action,
 * is moved to the main thread, and is dispatched in OnAction by its "action" name to a single
 * helper. MessagingCenter subscriptions send events back into the page as calls to
 * window.evalFromCSharp, or they navigate, show alerts or log. The site address is read from the
 * app's "JxcURL" property, which must be set before this page is built.
 */
using System.Collections.Generic;
using CustomRenderer.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CustomRenderer
{
    /// <summary>
    /// Shows the site and routes the site's bridge calls to the helpers, on the main thread.
    /// </summary>
    public class HybridWebViewPage : ContentPage
    {
        /// <summary>
        /// Where the site serves its comma-separated list of external address fragments.
        /// </summary>
        public const string ExternalURLListPath = "/app/external-url-list";

        /// <summary>
        /// Because this flag is static, the external address list is requested once per process,
        /// even if the page is built again.
        /// </summary>
        static bool externalURLsRequested;

        /// <summary>
        /// Maps the error codes sent with "DisplayAlert" to message texts; an unknown code falls
        /// back to the general error body.
        /// </summary>
        static readonly Dictionary<string, string> alertTexts = new Dictionary<string, string>
        {
            ["ERR_NOT_SUPPORTED_FUNCTION"] = AppResources.NotSupportedFunctionBody,
            ["ERR_FACEBOOK_SHARE"] = AppResources.ErrorFacebookShare,
            ["ERR_INSTAGRAM_SHARE"] = AppResources.ErrorInstagramShare,
            ["ERR_YOUTUBE_SHARE"] = AppResources.ErrorYoutubeShare,
            ["ERR_EXCEPTION"] = AppResources.ErrorBody,
        };

        readonly HybridWebView webView;
        readonly Downloader downloader;
        readonly MultiDownloader multiDownloader;
        readonly VideoCompressor videoCompressor;
        readonly Share share;
        readonly InAppBilling inAppBilling;
        readonly SocialLogin socialLogin;
        readonly FirebaseHandler firebaseHandler;
        readonly FacebookPixelHandler facebookPixelHandler;
        readonly AdjustHandler adjustHandler;
        readonly RequestReview requestReview;
        readonly GalleryHelper galleryHelper;

        public HybridWebViewPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // A missing "JxcURL" key throws KeyNotFoundException from the Properties dictionary. A
            // value that is not a string gives null, which then fails at the TrimEnd call below.
            webView = new HybridWebView { Uri = Application.Current.Properties["JxcURL"] as string };
            Content = webView;

            downloader = new Downloader(this);
            multiDownloader = new MultiDownloader(this);
            videoCompressor = new VideoCompressor(this);
            share = new Share(this);
            inAppBilling = new InAppBilling(this);
            socialLogin = new SocialLogin();
            firebaseHandler = new FirebaseHandler(this);
            facebookPixelHandler = new FacebookPixelHandler();
            adjustHandler = new AdjustHandler();
            requestReview = new RequestReview(this);
            galleryHelper = new GalleryHelper(this);

            // The view may call this off the main thread, so each message is queued onto the main
            // thread before OnAction touches the view or shows anything.
            webView.RegisterAction(data => Device.BeginInvokeOnMainThread(() => OnAction(data)));

            // The receipt is pasted into the script unchanged, so it must already be valid script
            // text such as a JSON object; a bare string would lack its quotes.
            MessagingCenter.Subscribe<object, string>(this, "IAP_v2", (sender, receipt) => Eval("window.evalFromCSharp('IAP_v2', " + receipt + ")"));
            // Assigning a string to Source uses Forms' implicit conversion to a UrlWebViewSource.
            MessagingCenter.Subscribe<object, string>(this, "navigate", (sender, url) => Device.BeginInvokeOnMainThread(() => webView.Source = url));
            MessagingCenter.Subscribe<object, string>(this, "push_received", (sender, arg) => Eval("window.evalFromCSharp('push_received')"));
            MessagingCenter.Subscribe<object, string>(this, "DisplayAlert", (sender, code) => Device.BeginInvokeOnMainThread(() =>
                DisplayAlert(AppResources.ErrorAlertTitle, alertTexts.TryGetValue(code, out var text) ? text : AppResources.ErrorBody, AppResources.AlertOKBtn)));
            MessagingCenter.Subscribe<object, string>(this, "SendErrorLog", (sender, log) => System.Console.WriteLine("SendErrorLog: " + log));

            // The trailing slash is trimmed so the path is not doubled: a site address of SITE/
            // gives SITE/app/external-url-list.
            if (!externalURLsRequested)
            {
                externalURLsRequested = true;
                ExternalURLInterface.Init(webView.Uri.TrimEnd('/') + ExternalURLListPath);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This only warns and the page still loads. The check runs on every appearance, so
            // returning to the page while offline shows the alert again.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                DisplayAlert(AppResources.NetworkErrorTitle, AppResources.NetworkErrorBody, AppResources.AlertOKBtn);
            }
        }

        /// <summary>
        /// Runs a script in the page, on the main thread.
        /// </summary>
        public void Eval(string script)
        {
            Device.BeginInvokeOnMainThread(() => webView.Eval(script));
        }

        /// <summary>
        /// Returning true always consumes the back press. It steps back in the site's history when
        /// the renderer reports that it can; otherwise it closes the app rather than popping this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (webView.CustomCanGoBack)
            {
                webView.GoBack();
            }
            else
            {
                CloseApplication.CloseApp();
            }
            return true;
        }

        /// <summary>
        /// Turns a token into text for helpers that parse it themselves. A missing token or JSON
        /// null gives null, a string gives its raw value, and anything else gives compact JSON. For
        /// example, {"a":1} stays {"a":1}, while "x" becomes x without quotes.
        /// </summary>
        static string JsonText(JToken token)
        {
            return token == null || token.Type == JTokenType.Null ? null
                : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }

        /// <summary>
        /// data is the JSON text the site passes to invokeCSharpAction: {"action": NAME, ...}.
        /// </summary>
        void OnAction(string data)
        {
            // Malformed JSON, or text that is not an object, makes Parse throw, and nothing here
            // catches it.
            var json = JObject.Parse(data);
            // The string cast gives null for a missing key, so a message without an action matches
            // no case and does nothing; an object or array value makes the cast throw.
            string Text(string key) => (string)json[key];
            // ToObject needs "data" to be an object whose values convert to strings. A missing
            // "data" passes null to the analytics handler.
            Dictionary<string, string> Dict() => json["data"]?.ToObject<Dictionary<string, string>>();

            switch (Text("action"))
            {
                case "download":
                    downloader.Download(Text("url"), Text("filename"), Text("filetype"), Text("downloadType"), Text("oldFilename"));
                    break;
                case "download_multi":
                    // Here "data" is passed on as text without conversion, so it may be an array
                    // or an object that the helper decodes itself.
                    multiDownloader.Downloads(JsonText(json["data"]));
                    break;
                case "convertmp4":
                    videoCompressor.ChooseVideoAndCompress();
                    break;
                case "linkshare":
                    share.ShareUri(Text("url"));
                    break;
                case "linkshare_v2":
                    // The file is downloaded with downloadType "tempfile" and is shared only when
                    // the completion reports that it was saved.
                    downloader.Download(Text("url"), Text("filename"), Text("filetype"), "tempfile", null, (sender, e) =>
                    {
                        if (e.FileSaved) share.ShareFile(e.FilePath);
                    });
                    break;
                case "videoshare":
                    // shareType is read as a number and cast to EShareType; a missing key makes
                    // the int cast throw.
                    var shareType = (EShareType)(int)json["shareType"];
                    // The file type is fixed to "video" and downloadType is null. The share uses
                    // the native URI when the download produced one, and the file path otherwise.
                    downloader.Download(Text("url"), Text("filename"), "video", null, Text("oldFilename"), (sender, e) =>
                    {
                        if (!e.FileSaved) return;
                        if (e.hasNativeUri) share.VideoShare(shareType, e.NativeUri);
                        else share.VideoShare(shareType, e.FilePath);
                    });
                    break;
                // These three action names all lead to the same purchase call with productId and
                // paymentId.
                case "IAP":
                case "IAP_v2":
                case "subscription":
                    inAppBilling.PurchaseItem(Text("productId"), Text("paymentId"));
                    break;
                case "line_login":
                    socialLogin.LineLogin();
                    break;
                case "fb_analytics":
                    firebaseHandler.LogEvent(Dict());
                    break;
                case "pixel_analytics":
                    facebookPixelHandler.LogEvent(Dict());
                    break;
                case "adjust_analytics":
                    adjustHandler.LogEvent(Dict());
                    break;
                case "review":
                    requestReview.Open();
                    break;
                case "apppush":
                    firebaseHandler.RegisterToken();
                    break;
                case "appgallery":
                    // Gallery calls are dispatched a second time by "method"; an unknown method
                    // does nothing.
                    switch (Text("method"))
                    {
                        case "InitGalleryData":
                            galleryHelper.InitGalleryData();
                            break;
                        case "GetThumbnails":
                            galleryHelper.GetThumbnails(JsonText(json["data"]));
                            break;
                        case "GetMediaBinaryData":
                            galleryHelper.GetMediaBinaryData(JsonText(json["data"]));
                            break;
                    }
                    break;
            }
        }
    }
}
