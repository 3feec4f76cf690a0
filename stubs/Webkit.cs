// Stand-in for Android's WebView (Android.Webkit): the phone plays the page's engine. It keeps the
// history, calls the app's clients back as a page loads, prints each load with its user agent and
// each script evaluated in the page, and hands the page's calls to the JavaScript interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Stubs;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        public Android.Net.Uri Url { get; set; }
    }

    class ValueCallback : Java.Lang.Object, IValueCallback
    {
        public Action<Java.Lang.Object> Receive;
        public void OnReceiveValue(Java.Lang.Object value) => Receive(value);
    }

    public class WebSettings : Java.Lang.Object
    {
        public enum PluginState
        {
            On,
            OnDemand,
            Off,
        }

        public string UserAgentString { get; set; } =
            $"Mozilla/5.0 (Linux; Android {Phone.AndroidVersion}; Phone Build/STUB; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/120.0.0.0 Mobile Safari/537.36";
        public bool JavaScriptEnabled { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public bool BuiltInZoomControls { get; set; }
        public bool SupportsMultipleWindows { get; private set; }
        public void SetSupportMultipleWindows(bool support) => SupportsMultipleWindows = support;
        /// <summary>
        /// This stub ignores the setting, unlike Android's WebSettings, where turning zoom support
        /// off stops the view from zooming.
        /// </summary>
        public void SetSupportZoom(bool support) { }
        public void SetPluginState(PluginState state) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void DoUpdateVisitedHistory(WebView view, string url, bool isReload) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public abstract class FileChooserParams : Java.Lang.Object
        {
            public abstract string[] GetAcceptTypes();
        }

        class AcceptTypes : FileChooserParams
        {
            public string[] Types;
            public override string[] GetAcceptTypes() => Types;
        }

        internal static FileChooserParams For(string accept) => new AcceptTypes { Types = accept.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) };

        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg) => false;
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
    }

    public class WebView : Android.Views.View
    {
        public class WebViewTransport : Java.Lang.Object
        {
            public WebView WebView { get; set; }
        }

        // The page on screen: the web view that loaded last.
        public static WebView Top;

        readonly List<string> history = new List<string>();
        int current = -1;
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        string bridge;
        WebViewClient client;
        WebChromeClient chrome;

        public WebView(Android.Content.Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public void SetWebViewClient(WebViewClient value) => client = value;
        public void SetWebChromeClient(WebChromeClient value) => chrome = value;
        /// <summary>
        /// In Android, the object's annotated methods become callable from the page's JavaScript
        /// after the next load. In this stub they are reached only through CallScript.
        /// </summary>
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => interfaces[name] = obj;
        public void RemoveJavascriptInterface(string name) => interfaces.Remove(name);
        public bool CanGoBack() => current > 0;
        public bool CanGoForward() => current < history.Count - 1;

        public void LoadUrl(string url)
        {
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(url);
            current++;
            Show();
        }

        public void GoBack()
        {
            if (!CanGoBack()) return;
            current--;
            Show();
        }

        void Show()
        {
            var url = history[current];
            Top = this;
            bridge = null;
            Phone.Print($"load {url} ua={Settings.UserAgentString}");
            Phone.Post(() =>
            {
                client?.DoUpdateVisitedHistory(this, url, false);
                client?.OnPageFinished(this, url);
            });
        }

        /// <summary>
        /// This stub never runs the script and never calls resultCallback, unlike Android, which
        /// runs the script in the page and passes its result to a non-null callback. Here the
        /// script is only printed and scanned for the invokeCSharpAction bridge.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            // A page whose activity has left the screen shows nothing.
            if (Context is Android.App.Activity activity && activity != Phone.Foreground)
                return;
            Phone.Print("eval " + script);
            var call = Regex.Match(script, @"function invokeCSharpAction\((\w+)\)\{(\w+)\.(\w+)\(\1\);\}");
            if (call.Success)
                bridge = call.Groups[2].Value + "." + call.Groups[3].Value;
        }

        // The page calls invokeCSharpAction(data): the bridge script hands it to the named interface.
        public void CallScript(string data)
        {
            var target = bridge?.Split('.');
            if (target == null || !interfaces.TryGetValue(target[0], out var obj))
            {
                Phone.Print("js error: invokeCSharpAction is not defined");
                return;
            }
            var method = obj.GetType().GetMethods().First(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == target[1]
                && m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null);
            method.Invoke(obj, new object[] { data });
        }

        // The user taps a link in the page.
        public void Tap(string url)
        {
            if (client == null || !client.ShouldOverrideUrlLoading(this, new WebResourceRequest { Url = Android.Net.Uri.Parse(url) }))
                LoadUrl(url);
        }

        // The page opens a window.
        public void Popup(string url)
        {
            if (!Settings.SupportsMultipleWindows || chrome == null)
            {
                Tap(url);
                return;
            }
            var transport = new WebViewTransport();
            var message = new Android.OS.Message { Obj = transport };
            message.Target = () => Phone.Post(() =>
            {
                Phone.Print("popup window opens");
                transport.WebView?.Tap(url);
            });
            if (!chrome.OnCreateWindow(this, false, true, message))
                Phone.Print("popup blocked");
        }

        // The page's file input is tapped.
        public void ChooseFile(string accept)
        {
            var callback = new ValueCallback
            {
                Receive = value => Phone.Print("file input receives " + (value == null ? "nothing" : value.ToString())),
            };
            if (chrome == null || !chrome.OnShowFileChooser(this, callback, WebChromeClient.For(accept)))
                Phone.Print("file input: no chooser");
        }
    }
}
