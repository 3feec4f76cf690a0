// Stand-ins for the outside services the app reports to: Firebase (messaging, analytics, instance
// id token, dynamic links) with Google Play services' task type, Adjust and Facebook app events.
// They print what they are given.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public class Task : Java.Lang.Object
    {
        readonly Java.Lang.Object result;
        public Task(Java.Lang.Object result) { this.result = result; }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            Phone.Post(() => listener.OnSuccess(result));
            return this;
        }
    }
}

namespace Firebase.DynamicLinks
{
    public class PendingDynamicLinkData : Java.Lang.Object
    {
        public Android.Net.Uri Link { get; set; }
    }

    public class FirebaseDynamicLinks : Java.Lang.Object
    {
        public static FirebaseDynamicLinks Instance { get; } = new FirebaseDynamicLinks();

        // The link the app was installed through reaches its first launch only.
        public Android.Gms.Tasks.Task GetDynamicLink(Android.Content.Intent intent)
        {
            // The intent argument is ignored, and the link comes only from Phone.DynamicLink.
            // Firebase reads the link from the launching intent or from the install.
            var link = Phone.DynamicLink;
            Phone.DynamicLink = null;
            return new Android.Gms.Tasks.Task(link == null ? null : new PendingDynamicLinkData { Link = Android.Net.Uri.Parse(link) });
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        public RemoteMessage(Dictionary<string, string> message)
        {
            Data = message.Where(m => m.Key != "title" && m.Key != "body" && m.Key != "imageUrl").ToDictionary(m => m.Key, m => m.Value);
            if (message.ContainsKey("title") || message.ContainsKey("body") || message.ContainsKey("imageUrl"))
                notification = new Notification
                {
                    Title = message.GetValueOrDefault("title"),
                    Body = message.GetValueOrDefault("body"),
                    ImageUrl = message.TryGetValue("imageUrl", out var url) ? Android.Net.Uri.Parse(url) : null,
                };
        }

        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public string Title { get; set; }
            public string Body { get; set; }
            public Android.Net.Uri ImageUrl { get; set; }
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        /// <summary>
        /// A new token is made on each run of the program, whereas the real instance id keeps its
        /// token across launches until it is reset.
        /// </summary>
        public string Token { get; } = "fcm-" + Guid.NewGuid().ToString("N");
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        /// <summary>
        /// A new instance is made on each call, whereas Firebase returns one shared instance; here
        /// the instances hold no state.
        /// </summary>
        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => new FirebaseAnalytics();

        public void LogEvent(string name, Android.OS.Bundle parameters) => Phone.Print($"firebase event {name} {parameters}");
    }
}

namespace Com.Adjust.Sdk
{
    public class AdjustEvent : Java.Lang.Object
    {
        public readonly string Token;
        public readonly List<KeyValuePair<string, string>> CallbackParameters = new List<KeyValuePair<string, string>>();
        public double? Revenue;
        public string Currency;

        public AdjustEvent(string eventToken) { Token = eventToken; }

        public void AddCallbackParameter(string key, string value) => CallbackParameters.Add(new KeyValuePair<string, string>(key, value));

        public void SetRevenue(double revenue, string currency)
        {
            Revenue = revenue;
            Currency = currency;
        }
    }

    public static class Adjust
    {
        public static void TrackEvent(AdjustEvent adjustEvent)
        {
            var revenue = adjustEvent.Revenue == null ? "" : FormattableString.Invariant($" revenue={adjustEvent.Revenue} {adjustEvent.Currency}");
            var parameters = string.Join(", ", adjustEvent.CallbackParameters.Select(p => p.Key + "=" + p.Value));
            Phone.Print($"adjust event {adjustEvent.Token}{revenue} callback={{{parameters}}}");
        }
    }
}

namespace Xamarin.Facebook.AppEvents
{
    public class AppEventsLogger : Java.Lang.Object
    {
        public static AppEventsLogger NewLogger(Android.Content.Context context) => new AppEventsLogger();

        public void LogPurchase(Java.Math.BigDecimal purchaseAmount, Java.Util.Currency currency, Android.OS.Bundle parameters) =>
            Phone.Print($"facebook purchase {purchaseAmount} {currency} {parameters}");

        public void LogEvent(string eventName) => Phone.Print("facebook event " + eventName);
    }
}
