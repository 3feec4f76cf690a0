/*
 * Turns a string dictionary from shared code into a Facebook app event. A "purchase" type becomes
 * a purchase log with price, currency and item details, and any other type is logged by its name
 * alone. The logger is made once per handler from the main activity's context, so that context
 * must exist before the handler is built. Any exception, including a null dictionary, is posted as
 * a "SendErrorLog" message instead of escaping.
 */
using System;
using System.Collections.Generic;

using Xamarin.Facebook.AppEvents;
using Android.OS;
using Xamarin.Forms;

[assembly: Dependency(typeof(CustomRenderer.Droid.FacebookPixelHandler))]
namespace CustomRenderer.Droid
{
    public class FacebookPixelHandler : IFacebookPixelHandler
    {
        private AppEventsLogger logger;
        public FacebookPixelHandler()
        {
            logger = AppEventsLogger.NewLogger(MainActivity.Context);
        }

        public void LogEvent(Dictionary<string, string> dict)
        {
            try
            {
                // A dictionary without a "type" key logs nothing.
                if (dict.ContainsKey("type"))
                {
                    var eventType = dict["type"];

                    if (eventType == "purchase")
                    {
                        var currency = dict.ContainsKey("currency") ? dict["currency"] : "KRW";
                        var paymentId = dict.ContainsKey("paymentId") ? dict["paymentId"] : "";
                        var productId = dict.ContainsKey("productId") ? dict["productId"] : "";
                        var productName = dict.ContainsKey("gaDescription") ? dict["gaDescription"] : "";

                        // Missing keys fall back to price 0 and quantity 1. Text that does not
                        // parse throws into the catch below, so the whole event is skipped.
                        double productPrice = double.Parse(dict.ContainsKey("productPrice") ? dict["productPrice"] : "0");
                        long quantity = long.Parse(dict.ContainsKey("quantity") ? dict["quantity"] : "1");

                        Bundle itemBundle = new Bundle();
                        itemBundle.PutString("fb_content_id", productId);
                        itemBundle.PutString("fb_description", productName);
                        // Built by concatenation, so paymentId "A1" with quantity 2 yields [{"id":
                        // "A1", "quantity": 2}].
                        itemBundle.PutString("fb_content", "[{\"id\": \"" + paymentId + "\", \"quantity\": " + quantity + "}]");

                        logger.LogPurchase(new Java.Math.BigDecimal(productPrice), Java.Util.Currency.GetInstance(currency), itemBundle);
                        

                    }
                    else
                    {
                        logger.LogEvent(eventType);
                    }
                }
            }
            catch (Exception ex)
            {
                if(ex != null)
                {
                    Xamarin.Forms.MessagingCenter.Send<object, string>(new object(), "SendErrorLog", ex.ToString());  
                }
            }
        }
    }
}
