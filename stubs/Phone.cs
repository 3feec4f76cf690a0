// Stand-in for the Android device that runs the app: the phone. It starts the activity marked
// MainLauncher as Android does, runs the app's main thread, holds the device's settings (storage
// folder, API level, locale, network, permissions, installed apps), plays the user from standard
// input and prints one line for each thing the device shows or does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Android.App;
using Android.Content;

namespace Stubs
{
    public static class Phone
    {
        public static TextWriter Out = Console.Out;
        public static int ApiLevel = 33;
        public static bool Offline;
        public static bool DenyPermissions;
        public static string Storage;
        public static string ExternalStorage => Path.Combine(Storage, "sdcard");
        public static string PackageName = "customrenderer.droid";
        public static string DynamicLink;
        public static Activity Foreground;
        public static Looper Main;
        public static Assembly App;
        public static readonly Queue<string[]> Picks = new Queue<string[]>();
        public static readonly List<Notification> Notifications = new List<Notification>();
        static bool exited;

        // What each known app handles: data schemes and intent actions.
        static readonly Dictionary<string, string[]> KnownApps = new Dictionary<string, string[]>
        {
            ["com.android.chrome"] = new[] { "http", "https" },
            ["com.android.vending"] = new[] { "market" },
            ["com.android.documentsui"] = new[] { Intent.ActionGetContent, Intent.ActionPick },
            ["com.facebook.katana"] = new[] { "com.facebook.reels.SHARE_TO_REEL", "com.facebook.stories.ADD_TO_STORY" },
            ["com.instagram.android"] = new[] { "com.instagram.share.ADD_TO_STORY" },
            ["com.google.android.youtube"] = new[] { Intent.ActionSend },
            ["kvp.jjy.MispAndroid320"] = new[] { "ispmobile" },
            ["com.kftc.bankpay.android"] = new[] { "kftc-bankpay" },
        };
        public static readonly Dictionary<string, string[]> Installed = new Dictionary<string, string[]>();
        public const string Picker = "com.android.documentsui";

        public const string Usage = @"usage: Phone [options] < actions
options:
  --storage DIR        the phone's storage folder (default: a new temporary folder)
  --web DIR            the folder the web stand-in serves for every host
  --api N              Android API level (default 33)
  --offline            no network
  --deny-permissions   every permission is refused
  --install PKG[=H+H]  apps installed besides the browser, the store and the file picker
                       (known: com.facebook.katana com.instagram.android com.google.android.youtube
                       kvp.jjy.MispAndroid320 com.kftc.bankpay.android; H: schemes or actions it handles)
  --uninstall PKG      remove a preinstalled app (com.android.chrome, com.android.vending, com.android.documentsui)
  --dynamic-link URL   the dynamic link the first launch after install receives
  --locale NAME        the phone's language and region, e.g. de-DE (default: invariant)
actions, one a line:
  js JSON | tap URL | popup URL | file ACCEPT | pick [PATH...] | back | push JSON
  notification | link URL | wait SECONDS";

        public static void Print(string line)
        {
            lock (Out)
            {
                Out.WriteLine(line);
                Out.Flush();
            }
        }

        public static void Post(Action action) => Main.Post(action);

        public static int Run(string[] args, TextReader input, TextWriter output)
        {
            Out = output;
            string web = null;
            var locale = CultureInfo.InvariantCulture;
            foreach (var app in new[] { "com.android.chrome", "com.android.vending", Picker })
                Installed[app] = KnownApps[app];
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--storage": Storage = Path.GetFullPath(args[++i]); break;
                    case "--web": web = Path.GetFullPath(args[++i]); break;
                    case "--api": ApiLevel = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--offline": Offline = true; break;
                    case "--deny-permissions": DenyPermissions = true; break;
                    case "--dynamic-link": DynamicLink = args[++i]; break;
                    case "--locale": locale = CultureInfo.GetCultureInfo(args[++i]); break;
                    case "--uninstall": Installed.Remove(args[++i]); break;
                    case "--install":
                        foreach (var item in args[++i].Split(',', StringSplitOptions.RemoveEmptyEntries))
                        {
                            var parts = item.Split('=');
                            Installed[parts[0]] = parts.Length > 1 ? parts[1].Split('+') : KnownApps.GetValueOrDefault(parts[0], new string[0]);
                        }
                        break;
                    default:
                        output.WriteLine(Usage);
                        return 2;
                }
            }
            Storage ??= Directory.CreateTempSubdirectory("phone").FullName;
            Directory.CreateDirectory(ExternalStorage);
            CultureInfo.DefaultThreadCurrentCulture = locale;
            CultureInfo.CurrentCulture = locale;

            App = Assembly.Load("CustomRenderer.Droid");
            var manifest = Path.Combine(Path.GetDirectoryName(App.Location), "Properties", "AndroidManifest.xml");
            if (File.Exists(manifest))
                PackageName = System.Xml.Linq.XDocument.Load(manifest).Root.Attribute("package").Value;
            // The app's private files folder, where Environment.SpecialFolder.Personal points.
            var files = Path.Combine(Storage, "data", PackageName, "files");
            Directory.CreateDirectory(Path.Combine(files, ".config"));
            File.WriteAllText(Path.Combine(files, ".config", "user-dirs.dirs"), $"XDG_DOCUMENTS_DIR=\"{files}\"\n");
            Environment.SetEnvironmentVariable("HOME", files);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(files, ".config"));

            WebServer server = null;
            int port = 9;
            if (!Offline)
            {
                server = new WebServer(web);
                port = server.Port;
            }
            // The app's HTTP goes to the web stand-in through a proxy setting.
            var proxy = new WebProxy("http://127.0.0.1:" + port);
            HttpClient.DefaultProxy = proxy;
            WebRequest.DefaultWebProxy = proxy;

            Main = new Looper();
            var launcher = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Post(() => StartActivity(new Intent(Intent.ActionMain) { Component = launcher }));
            new Thread(() => ReadActions(input)) { IsBackground = true }.Start();
            Main.Loop();
            server?.Stop();
            return 0;
        }

        static void ReadActions(TextReader input)
        {
            string line;
            while (!exited && (line = input.ReadLine()) != null)
            {
                Main.WaitIdle();
                line = line.Trim();
                if (exited || line.Length == 0 || line.StartsWith("#"))
                    continue;
                int space = line.IndexOf(' ');
                string name = space < 0 ? line : line.Substring(0, space);
                string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
                if (name == "wait")
                    Thread.Sleep((int)(double.Parse(arg, CultureInfo.InvariantCulture) * 1000));
                else
                    Post(() => Act(name, arg));
            }
            Main.WaitIdle();
            Main.Stop();
        }

        static void Act(string name, string arg)
        {
            var page = Android.Webkit.WebView.Top;
            switch (name)
            {
                case "js": page?.CallScript(arg); break;
                case "tap": page?.Tap(arg); break;
                case "popup": page?.Popup(arg); break;
                case "file": page?.ChooseFile(arg); break;
                case "pick": Picks.Enqueue(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries)); break;
                case "back": Foreground?.BackPressed(); break;
                case "push": Push(arg); break;
                case "notification": TapNotification(); break;
                case "link": StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(arg))); break;
                default: Print("unknown action: " + name); break;
            }
        }

        // A push message arrives: Android creates the app's messaging service and hands it on.
        static void Push(string json)
        {
            var message = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            var service = App.GetTypes().First(t => t.GetCustomAttributes<IntentFilterAttribute>()
                .Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            var instance = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(service);
            instance.OnCreate();
            instance.OnMessageReceived(new Firebase.Messaging.RemoteMessage(message));
        }

        static void TapNotification()
        {
            // Only the newest notification can be tapped, whereas on Android the user can tap any
            // notification in the shade.
            var notification = Notifications.LastOrDefault();
            if (notification == null)
            {
                Print("no notification");
                return;
            }
            Print("notification tapped: " + notification.Title);
            if ((notification.Flags & NotificationFlags.AutoCancel) != 0)
                Notifications.Remove(notification);
            notification.ContentIntent?.Send();
        }

        public static string AndroidVersion
        {
            get
            {
                if (ApiLevel >= 32) return (ApiLevel - 20).ToString();
                if (ApiLevel >= 29) return (ApiLevel - 19).ToString();
                string[] older = { "4.1", "4.2", "4.3", "4.4", "4.4", "5.0", "5.1", "6.0", "7.0", "7.1", "8.0.0", "8.1.0", "9" };
                return ApiLevel >= 16 ? older[ApiLevel - 16] : "4.0";
            }
        }

        // Android's activity manager: an explicit intent starts the app's own activity; an implicit
        // one goes to the app whose filter matches, or to an installed app that handles it.
        public static void StartActivity(Intent intent, Activity caller = null, int requestCode = -1)
        {
            // An implicit intent goes to the first match, in the app's own filters or else in
            // Installed, with no chooser; Android instead asks the user to choose when several
            // apps handle the intent and none is set as default.
            var type = intent.Component ?? App.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Matches(intent)));
            if (type != null)
            {
                Print("activity " + intent + " -> " + type.Name);
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                Foreground = activity;
                Post(() => activity.Create());
                return;
            }
            var scheme = intent.Data?.Scheme;
            var app = Installed.FirstOrDefault(a => (intent.Package == null || intent.Package == a.Key)
                && (a.Value.Contains(intent.Action) || (scheme != null && a.Value.Contains(scheme)))).Key;
            if (app == null)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            Print("activity " + intent + " -> " + app);
            // Only the file picker answers. Any other app is printed as started but neither comes
            // to the front nor returns a result. On Android, the started app's activity takes the
            // foreground.
            if (app == Picker && caller != null)
                Post(() => AnswerPicker(caller, requestCode, intent));
        }

        // The file picker answers with the user's next pick; no pick cancels it.
        static void AnswerPicker(Activity caller, int requestCode, Intent request)
        {
            var paths = Picks.Count > 0 ? Picks.Dequeue() : new string[0];
            if (paths.Length == 0)
            {
                Print("picker cancelled");
                caller.DeliverResult(requestCode, Result.Canceled, null);
                return;
            }
            var uris = paths.Select(p => MediaDb.UriFor(Path.Combine(ExternalStorage, p))).ToArray();
            var data = new Intent();
            if (request.GetBooleanExtra(Intent.ExtraAllowMultiple, false) && uris.Length > 1)
                data.ClipData = new ClipData(uris);
            else
                data.SetData(uris[0]);
            Print("picker picks " + string.Join(" ", uris.Select(u => u.ToString())));
            caller.DeliverResult(requestCode, Result.Ok, data);
        }

        /// <summary>
        /// One flag decides every permission in a request alike, with no dialog. Android asks the
        /// user, can answer each permission differently, and does not ask again for permissions
        /// already granted.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Print("permission request " + string.Join(" ", permissions) + (DenyPermissions ? " -> denied" : " -> granted"));
            var results = permissions.Select(_ => DenyPermissions ? Android.Content.PM.Permission.Denied : Android.Content.PM.Permission.Granted).ToArray();
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public static void Exit()
        {
            Print("exit");
            exited = true;
            Main.Stop();
        }
    }

    // The app's main thread: runs posted work in order, and is the SynchronizationContext that
    // awaits on the main thread come back to.
    public class Looper : SynchronizationContext
    {
        readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new System.Collections.Concurrent.BlockingCollection<Action>();
        Thread thread;
        int pending;
        volatile bool running;

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public void Post(Action action)
        {
            if (!queue.IsAddingCompleted)
                queue.Add(action);
        }

        public void PostDelayed(Action action, int milliseconds)
        {
            Interlocked.Increment(ref pending);
            System.Threading.Tasks.Task.Delay(milliseconds).ContinueWith(_ =>
            {
                Post(action);
                Interlocked.Decrement(ref pending);
            });
        }

        public void Stop() => queue.CompleteAdding();

        public void WaitIdle()
        {
            for (int quiet = 0; quiet < 3 && !queue.IsAddingCompleted; )
            {
                Thread.Sleep(20);
                quiet = queue.Count == 0 && pending == 0 && !running ? quiet + 1 : 0;
            }
        }

        public void Loop()
        {
            thread = Thread.CurrentThread;
            var previous = Current;
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                running = true;
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception from posted work prints and stops the loop, so Run returns and
                    // the program ends. Android instead kills the app's process and shows a crash
                    // dialog.
                    Phone.Print("app crashed: " + e);
                    Stop();
                }
                running = false;
            }
            SetSynchronizationContext(previous);
        }
    }

    // The web: serves files for any host from one folder, on 127.0.0.1 only; the phone's proxy
    // setting sends the app's HTTP here.
    public class WebServer
    {
        readonly System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        readonly string root;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public WebServer(string root)
        {
            this.root = root;
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Stop();

        void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
        }

        void Serve(System.Net.Sockets.TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream);
                var request = reader.ReadLine()?.Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                if (request == null || request.Length < 2)
                    return;
                var url = request[1];
                var path = Uri.UnescapeDataString(Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.AbsolutePath : url.Split('?')[0]);
                var file = root == null ? null : Path.Combine(root, path.TrimStart('/'));
                bool found = file != null && File.Exists(file);
                Phone.Print($"web {request[0]} {url} {(found ? 200 : 404)}");
                var body = found ? File.ReadAllBytes(file) : new byte[0];
                // Every found file goes out as application/octet-stream whatever its kind. Each
                // connection serves one request and then closes, unlike a real web server, which
                // sends a content type and can keep connections open.
                var head = $"HTTP/1.1 {(found ? "200 OK" : "404 Not Found")}\r\nContent-Length: {body.Length}\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n";
                var bytes = System.Text.Encoding.ASCII.GetBytes(head);
                stream.Write(bytes, 0, bytes.Length);
                if (request[0] != "HEAD")
                    stream.Write(body, 0, body.Length);
            }
        }
    }
}
