// Stand-in for the Android SDK's core types (Java.*, Android.App, Android.Content, Android.OS,
// Android.Net, Android.Views, Android.Widget): only the members the app calls, run by the phone
// (Stubs.Phone) over this machine's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs;

namespace Java.Lang
{
    public class Object
    {
        // Lets an array of Java objects (the picked files' URIs) go where one object is asked for.
        public static implicit operator Object(Object[] value) => value == null ? null : new JavaArray(value);
    }

    public class JavaArray : Object
    {
        public readonly Object[] Items;
        public JavaArray(Object[] items) { Items = items; }
        public override string ToString() => string.Join(" ", Items.Select(i => i?.ToString()));
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }
}

namespace Java.Net
{
    public class URISyntaxException : Java.Lang.Exception
    {
        public URISyntaxException(string input, string reason) : base(reason + ": " + input) { }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }

        /// <summary>
        /// Java rejects a prefix shorter than three characters and throws IOException when the
        /// directory is missing. This stub accepts any prefix and creates the directory.
        /// </summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            Directory.CreateDirectory(directory.Path);
            var path = System.IO.Path.Combine(directory.Path, prefix + Guid.NewGuid().ToString("N") + suffix);
            System.IO.File.Create(path).Dispose();
            return new File(path);
        }
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public readonly DateTime Value = DateTime.Now;
    }

    public class Currency : Java.Lang.Object
    {
        Currency(string code) { CurrencyCode = code; }
        public string CurrencyCode { get; }

        /// <summary>
        /// Any three upper-case letters pass here, whereas Java accepts only the ISO 4217 codes it
        /// knows and otherwise throws IllegalArgumentException.
        /// </summary>
        public static Currency GetInstance(string code)
        {
            if (code == null || code.Length != 3 || !code.All(char.IsUpper))
                throw new Java.Lang.Exception("IllegalArgumentException: " + code);
            return new Currency(code);
        }

        public override string ToString() => CurrencyCode;
    }
}

namespace Java.Text
{
    public class SimpleDateFormat : Java.Lang.Object
    {
        readonly string pattern;
        public SimpleDateFormat(string pattern) { this.pattern = pattern; }
        /// <summary>
        /// Unlike Java, the pattern goes straight to .NET custom date formatting with the invariant
        /// culture. Apostrophes are removed instead of being read as Java's quoting, and pattern
        /// letters whose meaning differs between the two do not give Java's text.
        /// </summary>
        public string Format(Java.Util.Date date) => date.Value.ToString(pattern.Replace("'", ""), System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Java.Math
{
    public class BigDecimal : Java.Lang.Object
    {
        readonly decimal value;
        /// <summary>
        /// Java's BigDecimal(double) keeps the exact binary value, so 0.1 prints with many digits
        /// and NaN throws NumberFormatException. The decimal cast here rounds 0.1 to 0.1, and NaN
        /// or very large values throw OverflowException.
        /// </summary>
        public BigDecimal(double value) { this.value = (decimal)value; }
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Library resource ids need no update here: the app's ids are fixed in Resource.
        public static void UpdateIdValues() { }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        public static Uri Parse(string text) => text == null ? throw new ArgumentNullException(nameof(text)) : new Uri(text);
        public static Uri WithAppendedPath(Uri baseUri, string segment) => new Uri(baseUri.text.TrimEnd('/') + "/" + System.Uri.EscapeDataString(segment));

        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public string Host
        {
            get
            {
                int start = text.IndexOf("://", StringComparison.Ordinal);
                if (start < 0) return null;
                var rest = text.Substring(start + 3);
                return rest.Split('/', '?', '#', ':')[0];
            }
        }
        /// <summary>
        /// Android returns the decoded last path segment, without the query, and null when there is
        /// no path. Here it is the raw text after the last slash, so a bare host address returns
        /// the host itself.
        /// </summary>
        public string LastPathSegment => text.TrimEnd('/').Split('/').Last();
        public override string ToString() => text;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Locale = 4,
        Orientation = 128,
        ScreenSize = 1024,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        O = 26,
        P = 28,
        S = 31,
        SV2 = 32,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.ApiLevel;
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>
        /// The pid is ignored: whatever process is named, the whole phone exits.
        /// </summary>
        public static void KillProcess(int pid) => Phone.Exit();
    }

    public static class Environment
    {
        public const string DirectoryDcim = "DCIM";
        public const string DirectoryPictures = "Pictures";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.ExternalStorage);
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Phone.ExternalStorage, type));
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutParcelableArray(string key, Java.Lang.Object[] value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;
        public ICollection<string> KeySet() => values.Keys;

        public override string ToString() => "{" + string.Join(", ", values.Select(v => v.Key + "=" + Show(v.Value))) + "}";

        static string Show(object value) => value is Java.Lang.Object[] items
            ? "[" + string.Join(", ", items.Select(i => i.ToString())) + "]"
            : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public class Message : Java.Lang.Object
    {
        public Java.Lang.Object Obj { get; set; }
        public Action Target;
        public void SendToTarget() => Target?.Invoke();
    }
}

namespace Android.Views
{
    public enum LayerType
    {
        None,
        Software,
        Hardware,
    }

    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context context) { Context = context; }
        public Android.Content.Context Context { get; }
        public readonly List<View> Children = new List<View>();
        public LayerType LayerType { get; private set; }
        public void SetLayerType(LayerType layerType, object paint) => LayerType = layerType;
        public void AddView(View child) => Children.Add(child);
    }
}

namespace Android.Widget
{
    public class VideoView : Android.Views.View
    {
        Android.Net.Uri video;
        public VideoView(Android.Content.Context context) : base(context) { }
        public event EventHandler Completion;
        public void SetVideoURI(Android.Net.Uri uri) => video = uri;
        public void SetZOrderOnTop(bool onTop) { }

        /// <summary>
        /// No video plays. The address is printed and Completion is posted after a fixed 200,
        /// whatever the video's length and even when no address was set.
        /// </summary>
        public void Start()
        {
            Phone.Print("video plays " + video);
            Phone.Main.PostDelayed(() => Completion?.Invoke(this, EventArgs.Empty), 200);
        }
    }
}

namespace Android.Content
{
    public enum IntentUriType
    {
        None = 0,
        Scheme = 1,
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        SingleTop = 0x20000000,
        ClearTop = 0x4000000,
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        static readonly ContentResolver resolver = new ContentResolver();

        public ContentResolver ContentResolver => resolver;
        public string PackageName => Phone.PackageName;

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent, this as Android.App.Activity);

        public void SendBroadcast(Intent intent) => Phone.Print("broadcast " + intent);

        /// <summary>
        /// Only the notification service exists here, with a new manager on each call. Any other
        /// name gives null, where Android would return the matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == NotificationService ? new Android.App.NotificationManager() : null;
    }

    public class ClipData : Java.Lang.Object
    {
        readonly Android.Net.Uri[] uris;
        public ClipData(Android.Net.Uri[] uris) { this.uris = uris; }
        public int ItemCount => uris.Length;
        public Item GetItemAt(int index) => new Item { Uri = uris[index] };

        public class Item : Java.Lang.Object
        {
            public Android.Net.Uri Uri { get; set; }
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionMediaMounted = "android.intent.action.MEDIA_MOUNTED";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraStream = "android.intent.extra.STREAM";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        readonly List<string> categories = new List<string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; private set; }
        public string DataString => Data?.ToString();
        public string Scheme => Data?.Scheme;
        public string Type { get; private set; }
        public string Package { get; private set; }
        public Type Component { get; set; }
        public ActivityFlags Flags { get; private set; }
        public ClipData ClipData { get; set; }

        /// <summary>
        /// Only string extras reach the bundle, unlike Android, whose Extras carries boolean and
        /// object extras too. A new bundle is built on each read.
        /// </summary>
        public Android.OS.Bundle Extras
        {
            get
            {
                if (extras.Count == 0) return null;
                var bundle = new Android.OS.Bundle();
                foreach (var extra in extras.Where(e => e.Value is string))
                    bundle.PutString(extra.Key, (string)extra.Value);
                return bundle;
            }
        }

        public Intent SetData(Android.Net.Uri uri) { Data = uri; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri uri, string type) { Data = uri; Type = type; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value as string : null;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;

        // intent:// addresses: intent://HOST/PATH#Intent;scheme=S;package=P;action=A;end
        public static Intent ParseUri(string uri, IntentUriType flags)
        {
            // The flags argument is ignored. Only scheme, package, action and S. string extras are
            // read, while Android also reads components, categories, launch flags and other typed
            // extras.
            if (!uri.StartsWith("intent:", StringComparison.Ordinal))
                return new Intent(ActionView, Android.Net.Uri.Parse(uri));
            int hash = uri.IndexOf("#Intent;", StringComparison.Ordinal);
            if (hash < 0 || !uri.EndsWith(";end", StringComparison.Ordinal))
                throw new Java.Net.URISyntaxException(uri, "not an intent: address");
            var intent = new Intent(ActionView);
            string scheme = null;
            foreach (var part in uri.Substring(hash + 8, uri.Length - hash - 12).Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = part.Split('=', 2);
                var value = pair.Length > 1 ? System.Uri.UnescapeDataString(pair[1]) : "";
                if (pair[0] == "scheme") scheme = value;
                else if (pair[0] == "package") intent.Package = value;
                else if (pair[0] == "action") intent.Action = value;
                else if (pair[0].StartsWith("S.")) intent.PutExtra(pair[0].Substring(2), value);
            }
            var data = uri.Substring(7, hash - 7);
            if (data.Length > 0)
                intent.Data = Android.Net.Uri.Parse(scheme != null ? scheme + ":" + data : data);
            return intent;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Package != null) parts.Add("pkg=" + Package);
            if (Component != null) parts.Add("cmp=" + Component.Name);
            if (extras.Count > 0) parts.Add("extras={" + string.Join(", ", extras.Select(e => e.Key + "=" + e.Value)) + "}");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class ContentValues : Java.Lang.Object
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public void Put(string key, string value) => Values[key] = value;
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataHost { get; set; }
        public string[] DataHosts { get; set; }
        public bool AutoVerify { get; set; }

        public bool Matches(Android.Content.Intent intent)
        {
            var schemes = (DataSchemes ?? new string[0]).Append(DataScheme).Where(s => s != null).ToArray();
            var hosts = (DataHosts ?? new string[0]).Append(DataHost).Where(h => h != null).ToArray();
            return Actions.Contains(intent.Action) && intent.Data != null && schemes.Contains(intent.Data.Scheme)
                && (hosts.Length == 0 || hosts.Contains(intent.Data.Host, StringComparer.OrdinalIgnoreCase));
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Activity : Android.Content.Context
    {
        readonly Dictionary<int, Android.Views.View> views = new Dictionary<int, Android.Views.View>();

        public Android.Content.Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }

        internal void Create() => OnCreate(null);
        internal void DeliverResult(int requestCode, Result resultCode, Android.Content.Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal void BackPressed() => OnBackPressed();

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public virtual void OnBackPressed()
        {
            Finish();
            if (Phone.Foreground == this)
                Phone.Exit();
        }

        public void SetContentView(int layoutResId) { }

        /// <summary>
        /// Any id yields a view, created on first request and then kept, whereas Android returns
        /// null for an id missing from the layout. SetContentView above loads nothing.
        /// </summary>
        public T FindViewById<T>(int id) where T : Android.Views.View
        {
            if (!views.TryGetValue(id, out var view))
                views[id] = view = (T)Activator.CreateInstance(typeof(T), this);
            return (T)view;
        }

        public void StartActivityForResult(Android.Content.Intent intent, int requestCode) => Phone.StartActivity(intent, this, requestCode);

        public void Finish() => IsFinishing = true;
    }

    public class Service : Android.Content.Context
    {
        public virtual void OnCreate() { }
    }

    public enum NotificationImportance
    {
        Max = 5,
    }

    [Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 67108864,
        OneShot = 1073741824,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; }
        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId;
        public string Title;
        public string Text;
        public Android.Graphics.Bitmap Picture;
        public PendingIntent ContentIntent;
        public NotificationFlags Flags { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly HashSet<string> channels = new HashSet<string>();

        public void CreateNotificationChannel(NotificationChannel channel) => channels.Add(channel.Id);

        public void Notify(int id, Notification notification)
        {
            // From Android 8.0 on, a notification whose channel does not exist is not shown.
            if (Phone.ApiLevel >= 26 && !channels.Contains(notification.ChannelId))
                return;
            Phone.Notifications.Add(notification);
            var picture = notification.Picture == null ? "none" : notification.Picture.Bytes.Length + " bytes";
            Phone.Print($"notification \"{notification.Title}\" \"{notification.Text}\" picture {picture}");
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Android.Content.Intent intent;
        PendingIntent(Android.Content.Intent intent) { this.intent = intent; }

        /// <summary>
        /// Context, request code and flags are ignored, and each call wraps the intent anew. As a
        /// result, OneShot does not stop a second Send, as it would on Android.
        /// </summary>
        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags)
            => new PendingIntent(intent);

        public void Send() => Phone.StartActivity(intent);
    }
}
