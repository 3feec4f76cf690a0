/*
 * Forwards analytics events from shared code to the Adjust SDK, registered with the Xamarin.Forms
 * DependencyService so shared code can resolve it through IAdjustHandler. LogEvent builds one
 * AdjustEvent from the dictionary's event key. For purchases it adds callback parameters and
 * revenue before tracking, and any failure is sent as a "SendErrorLog" message instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Com.Adjust.Sdk;
using CustomRenderer;
using CustomRenderer.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(AdjustHandler))]
namespace CustomRenderer.Droid
{
    public class AdjustHandler : IAdjustHandler
    {
        public void LogEvent(Dictionary<string, string> dict)
        {
            try
            {
                // Both keys are required; if either is missing, nothing is tracked and nothing is
                // logged.
                if(dict.ContainsKey("type") == false || dict.ContainsKey("eventKey") == false)
                {
                    return;
                }

                string type = dict["type"];

                AdjustEvent adjustEvent = new AdjustEvent(dict["eventKey"]);

                if(type == "purchase")
                {
                    // Missing purchase fields fall back to defaults: currency KRW, empty strings
                    // for ids and text, zero for price, tax and shipping, and quantity 1. A value
                    // that does not parse as a number throws into the catch below, so no event is
                    // sent.
                    string currency   = dict.ContainsKey("currency")       ? dict["currency"]       : "KRW";
                    string paymentId  = dict.ContainsKey("paymentId")      ? dict["paymentId"]      : "";
                    string productId  = dict.ContainsKey("productId")      ? dict["productId"]      : "";
                    string gaDesc     = dict.ContainsKey("gaDescription")  ? dict["gaDescription"]  : "";
                    string coupon     = dict.ContainsKey("coupon")         ? dict["coupon"]         : "";
                    double productPrice
                                      = double.Parse(dict.ContainsKey("productPrice") ? dict["productPrice"] : "0");
                    double tax        = double.Parse(dict.ContainsKey("tax")          ? dict["tax"]          : "0");
                    double shipping   = double.Parse(dict.ContainsKey("shipping")     ? dict["shipping"]     : "0");
                    long   quantity   = long.Parse  (dict.ContainsKey("quantity")     ? dict["quantity"]     : "1");

                    // Doubled braces emit literal braces, so productId "p1", gaDescription "Gem",
                    // KRW, price 1000 and quantity 2 give "{item_id:p1, item_name:Gem,
                    // currency:KRW, price:1000, quantity:2, }".
                    adjustEvent.AddCallbackParameter("items"       , $"{{item_id:{productId}, item_name:{gaDesc}, currency:{currency}, price:{productPrice}, quantity:{quantity}, }}");
                    adjustEvent.AddCallbackParameter("transaction_id",       paymentId);
                    adjustEvent.AddCallbackParameter("value"       ,       productPrice.ToString());
                    adjustEvent.AddCallbackParameter("tax"         ,       tax.ToString());
                    adjustEvent.AddCallbackParameter("shipping"    ,       shipping.ToString());
                    adjustEvent.AddCallbackParameter("currency"    ,       currency);
                    adjustEvent.AddCallbackParameter("coupon"      ,       coupon);
                    
                    // Revenue is the unit price as given; quantity is not multiplied in.
                    adjustEvent.SetRevenue(productPrice, currency);
                    Adjust.TrackEvent(adjustEvent);
                }
                else
                {
                    Adjust.TrackEvent(adjustEvent);
                }
            }
            catch (Exception e)
            {
                if (e != null)
                {
                    MessagingCenter.Send(new object(), "SendErrorLog", e.ToString());
                }
            }
        }
    }
}
