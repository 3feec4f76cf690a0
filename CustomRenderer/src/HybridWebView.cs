using System;
using Xamarin.Forms;

namespace CustomRenderer
{
    /// <summary>
    /// The web view that shows the site. The renderer keeps the Custom* values up to date and hands
    /// the page's invokeCSharpAction calls to InvokeAction.
    /// </summary>
    public class HybridWebView : WebView
    {
        Action<string> action;

        /// <summary>
        /// The site address.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// The site address under its other host form: "www." added, or taken off when present.
        /// </summary>
        public string WWWUri
        {
            get
            {
                var builder = new UriBuilder(Uri);
                builder.Host = builder.Host.StartsWith("www.") ? builder.Host.Substring(4) : "www." + builder.Host;
                return builder.Uri.ToString();
            }
        }

        public string CustomCurrentUrl { get; set; }
        public bool CustomCanGoBack { get; set; }
        public bool CustomCanGoForward { get; set; }

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            action?.Invoke(data);
        }
    }
}
