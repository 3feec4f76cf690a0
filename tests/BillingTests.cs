/*
 * Runs the phone inside this test process through Stubs.Phone.Run, on its own temp storage. It
 * types one IAP_v2 coin purchase and one subscription as js lines and checks the printed output.
 * Both must reach the page with a GPA order id as transactionId. Exactly one consume line must
 * appear, for coin_100, while the subscription is finalized.
 */
using System.IO;
using Plugin.InAppBilling;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The one test that makes the store stand-in answer paid, by its own call, with the phone in
    /// this process.
    /// </summary>
    public class BillingTests
    {
        [Fact]
        public void APaidPurchaseReachesThePageAndSubscriptionsAreFinalizedOthersConsumed()
        {
            // AnswerPaid is a static on the store stub, so only a phone running in this process
            // sees it; PhoneRun's child process would not. It is not set back afterwards.
            InAppBillingImplementation.AnswerPaid = true;
            var output = new StringWriter();
            var storage = Directory.CreateTempSubdirectory("phone-test").FullName;
            Stubs.Phone.Run(new[] { "--storage", storage },
                new StringReader("js {\"action\":\"IAP_v2\",\"productId\":\"coin_100\",\"paymentId\":\"pay-1\"}\n" +
                                 "js {\"action\":\"subscription\",\"productId\":\"monthly_subscription\",\"paymentId\":\"pay-2\"}\n"), output);
            var text = output.ToString();
            Assert.Matches(@"eval window.evalFromCSharp\('IAP_v2', \{ 'platform': 'google', 'signedData': '\{""orderId"":""GPA.\w+"",""productId"":""coin_100"".*'productId': 'coin_100', 'transactionId': 'GPA.\w+', 'paymentId': 'pay-1' \}\)", text);
            Assert.Matches(@"'productId': 'monthly_subscription', 'transactionId': 'GPA.\w+', 'paymentId': 'pay-2' \}\)", text);
            Assert.Matches(@"billing consume coin_100 GPA.\w+", text);
            Assert.Matches(@"billing finalize GPA.\w+", text);
            // A single consume line shows that the subscription is finalized without also being
            // consumed.
            Assert.Single(PhoneRun.Lines(text, "billing consume"));
        }
    }
}
