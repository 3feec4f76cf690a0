/*
 * Sends analytics events from shared code to Firebase and reads the current messaging token.
 * LogEvent reads a "type" key and picks one of three shapes: a purchase with one item plus totals,
 * a refund that carries only the transaction id, or any other name logged with a value of 1.
 * Missing fields fall back to defaults such as "KRW", 0 and 1. A bad number or any other exception
 * is posted as a "SendErrorLog" message instead of escaping.
 */
using System;
using System.Collections.Generic;

using Firebase.Analytics;
using Android.OS;
using Xamarin.Forms;

[assembly: Dependency(typeof(CustomRenderer.Droid.FirebaseHandler))]
namespace CustomRenderer.Droid
{
    public class FirebaseHandler : IFirebaseHandler
    {
        private FirebaseAnalytics mFirebaseAnalytics;
        public FirebaseHandler()
        {
            // The main activity's context has to be set before this handler is first created.
            mFirebaseAnalytics = FirebaseAnalytics.GetInstance(MainActivity.Context);
        }

        public void LogEvent(Dictionary<string, string> dict)
        {
            try
            {
                if (dict.ContainsKey("type"))
                {
                    var eventType = dict["type"];

                    Bundle bundle = new Bundle();

                    if (eventType == "purchase")
                    {
                        var currency = dict.ContainsKey("currency") ? dict["currency"] : "KRW";
                        var paymentId = dict.ContainsKey("paymentId") ? dict["paymentId"] : "";
                        var productId = dict.ContainsKey("productId") ? dict["productId"] : "";
                        var productName = dict.ContainsKey("gaDescription") ? dict["gaDescription"] : "";
                        var coupon = dict.ContainsKey("coupon") ? dict["coupon"] : "";

                        // Numbers are parsed from text, so a value such as "abc" throws a format
                        // error. The catch turns that into an error message and the event is
                        // skipped.
                        double productPrice = double.Parse(dict.ContainsKey("productPrice") ? dict["productPrice"] : "0");
                        double tax = double.Parse(dict.ContainsKey("tax") ? dict["tax"] : "0");
                        double shipping = double.Parse(dict.ContainsKey("shipping") ? dict["shipping"] : "0");
                        long quantity = long.Parse(dict.ContainsKey("quantity") ? dict["quantity"] : "1");


                        Bundle itemBundle = new Bundle();
                        itemBundle.PutString("item_id", productId);
                        itemBundle.PutString("item_name", productName);
                        itemBundle.PutString("currency", currency); // Only needed if no ecommerce currency is set.
                        itemBundle.PutDouble("price", productPrice); // Only needed if no ecommerce value is set.
                        itemBundle.PutLong("quantity", quantity);

                        // Items are passed as an array of bundles, and here the array holds
                        // exactly this one item.
                        bundle.PutParcelableArray("items", new Bundle[] { itemBundle });

                        // Put an unique identifier here for the transaction        
                        bundle.PutString("transaction_id", paymentId);

                        // The event value is the single product price and is not multiplied by
                        // quantity: price 5000 with quantity 3 still reports 5000.
                        bundle.PutDouble("value", productPrice);
                        bundle.PutDouble("tax", tax);
                        bundle.PutDouble("shipping", shipping);

                        bundle.PutString("currency", currency);
                        bundle.PutString("coupon", coupon);

                        mFirebaseAnalytics.LogEvent("purchase", bundle);
                    }
                    else if(eventType == "refund")
                    {
                        string paymentId = dict.ContainsKey("paymentId") ? dict["paymentId"] : "";

                        bundle.PutString("transaction_id", paymentId);

                        mFirebaseAnalytics.LogEvent("refund", bundle);
                    }
                    else
                    {
                        // Every other event is logged under its type string and carries a fixed
                        // value of 1.
                        bundle.PutInt("value", 1);
                        mFirebaseAnalytics.LogEvent(eventType, bundle);
                    }
                }
            }
            catch (Exception ex)
            {
                if(ex!=null)
                {
                    Xamarin.Forms.MessagingCenter.Send<object, string>(new object(), "SendErrorLog", ex.ToString());
                }
            }
        }

        public string GetFCMToken(){
            // Returns null rather than throwing when no instance id service is available.
            if (Firebase.Iid.FirebaseInstanceId.Instance == null)
            {
                return null;
            }
            return Firebase.Iid.FirebaseInstanceId.Instance.Token;
        }
    }
}
