/*
 * Each test types js lines, each holding one JSON action, into a fresh phone through PhoneRun. It
 * then asserts on what the phone prints: alerts, page loads, started activities, analytics logs
 * and the window.evalFromCSharp scripts sent back to the page. The assembly attribute below turns
 * off parallel runs for every test class in the assembly, including the in-process run in
 * BillingTests.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each action the site can call reaches its helper, through the phone.
    /// </summary>
    public class BridgeTests
    {
        /// <summary>
        /// These are the members of one purchase event, without braces, spliced into each analytics
        /// test's data object. With price 1200 and quantity 2, the logged value comes out as 1200,
        /// the price alone, not 2400.
        /// </summary>
        const string Purchase = "\"type\":\"purchase\",\"productId\":\"p1\",\"gaDescription\":\"Gold\",\"productPrice\":\"1200\",\"quantity\":\"2\",\"currency\":\"KRW\",\"paymentId\":\"pay-1\"";

        /// <summary>
        /// Each action is one input line: the js command, a space, the JSON, then a newline.
        /// </summary>
        static string Js(string json) => "js " + json + "\n";

        [Fact]
        public void PurchasesThatTheStoreDoesNotPayShowTheErrorAlert()
        {
            // The phone runs in a separate process, where the store answers unpaid. So none of the
            // three purchase actions (IAP_v2, IAP and subscription) reaches the page's IAP_v2
            // handler.
            var output = new PhoneRun().Run(
                Js("{\"action\":\"IAP_v2\",\"productId\":\"coin_100\",\"paymentId\":\"pay-1\"}") +
                Js("{\"action\":\"IAP\",\"productId\":\"coin_100\",\"paymentId\":\"pay-2\"}") +
                Js("{\"action\":\"subscription\",\"productId\":\"monthly_subscription\",\"paymentId\":\"pay-3\"}"));
            Assert.Contains("billing purchase coin_100 InAppPurchase pay-1 -> unpaid", output);
            Assert.Contains("billing purchase monthly_subscription Subscription pay-3 -> unpaid", output);
            // Three Notice alerts are expected, one per action, including the older IAP action
            // whose billing line is not checked.
            Assert.Equal(3, PhoneRun.Lines(output, "alert \"Notice\" \"Something went wrong. Please try again.\"").Length);
            Assert.DoesNotContain("evalFromCSharp('IAP_v2'", output);
        }

        [Fact]
        public void LineLoginLoadsTheLoginAddress()
        {
            var output = new PhoneRun().Run(Js("{\"action\":\"line_login\"}"));
            // Exactly one https load is expected, the LINE login address. The start page loads
            // over http, so it is not counted.
            Assert.Single(PhoneRun.Lines(output, "load https://"), l => l.Contains("/api/auth/line ua="));
        }

        [Fact]
        public void FirebaseAnalyticsLogsPurchasesWithTheirItemAndOtherEventsWithValueOne()
        {
            var output = new PhoneRun().Run(Js("{\"action\":\"fb_analytics\",\"data\":{" + Purchase + "}}") + Js("{\"action\":\"fb_analytics\",\"data\":{\"type\":\"login\"}}"));
            Assert.Contains("firebase event purchase {items=[{item_id=p1, item_name=Gold, currency=KRW, price=1200, quantity=2}], transaction_id=pay-1, value=1200, tax=0, shipping=0, currency=KRW, coupon=}", output);
            // An event other than purchase carries no item and is logged with value 1.
            Assert.Contains("firebase event login {value=1}", output);
        }

        [Fact]
        public void PixelAnalyticsLogsThePurchaseAmountAndCurrency()
        {
            var output = new PhoneRun().Run(Js("{\"action\":\"pixel_analytics\",\"data\":{" + Purchase + "}}") + Js("{\"action\":\"pixel_analytics\",\"data\":{\"type\":\"login\"}}"));
            // The fb_content entry takes the paymentId as its id and the quantity as a number, not
            // a string.
            Assert.Contains("facebook purchase 1200 KRW {fb_content_id=p1, fb_description=Gold, fb_content=[{\"id\": \"pay-1\", \"quantity\": 2}]}", output);
            Assert.Contains("facebook event login", output);
        }

        [Fact]
        public void AdjustTracksPurchasesWithItemsAndRevenueAndNothingWithoutEventKey()
        {
            var output = new PhoneRun().Run(
                Js("{\"action\":\"adjust_analytics\",\"data\":{\"eventKey\":\"abc123\"," + Purchase + "}}") +
                Js("{\"action\":\"adjust_analytics\",\"data\":{\"type\":\"login\",\"eventKey\":\"def456\"}}") +
                Js("{\"action\":\"adjust_analytics\",\"data\":{\"type\":\"login\"}}"));
            Assert.Contains("adjust event abc123 revenue=1200 KRW callback={items={item_id:p1, item_name:Gold, currency:KRW, price:1200, quantity:2, }, transaction_id=pay-1, value=1200, tax=0, shipping=0, currency=KRW, coupon=}", output);
            Assert.Contains("adjust event def456 callback={}", output);
            // Only two of the three Adjust actions carry an eventKey. A count of two event lines
            // shows that the one without a key is dropped.
            Assert.Equal(2, PhoneRun.Lines(output, "adjust event").Length);
        }

        [Fact]
        public void AHelperErrorIsWrittenOutBySendErrorLog()
        {
            // A productPrice of "abc" cannot be read as a number. The FormatException appears in
            // SendErrorLog's output, and no Adjust event is printed.
            var output = new PhoneRun().Run(Js("{\"action\":\"adjust_analytics\",\"data\":{\"type\":\"purchase\",\"eventKey\":\"abc123\",\"productPrice\":\"abc\"}}"));
            Assert.Contains("SendErrorLog: System.FormatException", output);
            Assert.Empty(PhoneRun.Lines(output, "adjust event"));
        }

        [Fact]
        public void ReviewOpensTheStorePageOfTheApp()
        {
            var output = new PhoneRun().Run(Js("{\"action\":\"review\"}"));
            // The store intent's id is the app's package, matched loosely as word characters and
            // dots.
            Assert.Matches(@"activity Intent \{ act=android.intent.action.VIEW dat=market://details\?id=[\w.]+ \} -> com.android.vending", output);
        }

        [Fact]
        public void ApppushSendsTheTokenWithTheDeviceIdThatStaysTheSame()
        {
            // Two apppush actions must give two identical register_fcmtoken calls. The whole match
            // is compared, so both the 36-character device id and the token must repeat.
            var output = new PhoneRun().Run(Js("{\"action\":\"apppush\"}") + Js("{\"action\":\"apppush\"}"));
            var calls = Regex.Matches(output, @"window.evalFromCSharp\('register_fcmtoken', \{ 'deviceId': ""([0-9a-f-]{36})"", 'fcmToken': ""(fcm-\w+)"" \}\)");
            Assert.Equal(2, calls.Count);
            Assert.Equal(calls[0].Value, calls[1].Value);
        }

        [Fact]
        public void DownloadMultiWithoutDataShowsTheInvalidDataCode()
        {
            // With no data array, the action ends in error code 5001 before any multi download
            // starts.
            var output = new PhoneRun().Run(Js("{\"action\":\"download_multi\"}"));
            Assert.Contains("alert \"Error\" \"Something went wrong. Please try again.(code 5001)\" [OK]", output);
            Assert.DoesNotContain("multi_download_start", output);
        }
    }
}
