// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init gives
// the real Xamarin.Forms its platform services and registers the app's [assembly: ExportRenderer]
// and [assembly: Dependency] classes; pages shown get their renderers; alerts are printed and
// answered; the back button reaches the current page.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        static bool initialized;

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            if (initialized) return;
            initialized = true;
            Device.PlatformServices = new Xamarin.Forms.Platform.Android.PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Xamarin.Forms.Platform.Android.SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IRenderer
    {
        void SetElement(VisualElement element);
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;

        protected void LoadApplication(Application app)
        {
            application = app;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", OnAlert);
            Show(app.MainPage);
            ((IPageController)app.MainPage).SendAppearing();
        }

        void OnAlert(Page page, AlertArguments arguments)
        {
            Element root = page;
            while (root.Parent != null) root = root.Parent;
            if (root != application || Phone.Foreground != this)
                return;
            var buttons = string.Join("/", new[] { arguments.Accept, arguments.Cancel }.Where(b => b != null));
            Phone.Print($"alert \"{arguments.Title}\" \"{arguments.Message}\" [{buttons}]");
            // The user taps the first button.
            arguments.SetResult(arguments.Accept != null);
        }

        void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation)
            {
                ((INavigationPageController)navigation).PushRequested += (sender, e) =>
                {
                    var previous = ((INavigationPageController)navigation).Peek(1);
                    Show(e.Page);
                    ((IPageController)previous)?.SendDisappearing();
                    ((IPageController)e.Page).SendAppearing();
                };
                Show(navigation.CurrentPage);
            }
            else if (page is ContentPage content && content.Content != null)
            {
                var view = content.Content;
                view.IsPlatformEnabled = true;
                // Only the content page's own top view gets a renderer, and only when one is
                // registered; Xamarin.Forms renders every view in the page's tree.
                var renderer = Registrar.Registered.GetHandlerType(view.GetType());
                if (renderer != null)
                    ((IRenderer)Activator.CreateInstance(renderer, this)).SetElement(view);
            }
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }

    public class WebViewRenderer : IRenderer
    {
        public WebViewRenderer(global::Android.Content.Context context) { Context = context; }

        public global::Android.Content.Context Context { get; }
        public global::Android.Webkit.WebView Control { get; private set; }
        public WebView Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
            {
                ((IWebViewController)old).EvalRequested -= OnEvalRequested;
                ((IWebViewController)old).GoBackRequested -= OnGoBackRequested;
                old.PropertyChanged -= OnPropertyChanged;
            }
            Element = (WebView)element;
            Control ??= new global::Android.Webkit.WebView(Context);
            ((IWebViewController)Element).EvalRequested += OnEvalRequested;
            ((IWebViewController)Element).GoBackRequested += OnGoBackRequested;
            Element.PropertyChanged += OnPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<WebView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e) { }

        void OnEvalRequested(object sender, EvalRequested e) => Control.EvaluateJavascript(e.Script, null);

        void OnGoBackRequested(object sender, EventArgs e) => Control.GoBack();

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName && Element.Source is UrlWebViewSource source)
                Control.LoadUrl(source.Url);
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Phone.Main.IsMainThread;
        /// <summary>
        /// Fixed at Light; Xamarin.Forms on Android reports the device's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);
        public Ticker CreateTicker() => new MainThreadTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        /// <summary>
        /// Every named size gives 14 here, where Xamarin.Forms maps each size to a platform font
        /// size.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws here; Xamarin.Forms gives an isolated store for the app.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Phone.StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));
        public void QuitApplication() => Phone.Exit();
        /// <summary>
        /// No measuring is done: an empty size comes back, where Xamarin.Forms measures the native
        /// view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Phone.Main.PostDelayed(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }, (int)interval.TotalMilliseconds);
        }

        class MainThreadTicker : Ticker
        {
            /// <summary>
            /// Both timer hooks do nothing, so the ticker never fires and Forms animations never
            /// advance; Xamarin.Forms drives them from the platform's frame timer.
            /// </summary>
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }
    }
}
