/*
 * Runs one in-app purchase for the web page and reports it over MessagingCenter. The product ID
 * decides whether it is bought as a subscription or a one-time item. After a completed purchase,
 * its receipt details go out as an IAP_v2 message; on platforms other than iOS, the purchase is
 * then finalized or consumed. Purchase errors send a cancel message, other failures show an alert
 * and are logged, and the billing connection is disconnected in finally.
 */
using System;
using CustomRenderer.Resources;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace CustomRenderer
{
    public class InAppBilling
    {
        private HybridWebViewPage page;

        public InAppBilling(HybridWebViewPage page)
        {
            this.page = page;
        }

        /// <summary>
        /// A null paymentId is passed to the purchase call and becomes an empty '' field in the
        /// message, because concatenating null adds nothing.
        /// </summary>
        public async void PurchaseItem(string productId, string paymentId = null, string payload = "com.dravavio.dravavio")
        {
            var billing = CrossInAppBilling.Current;

            // Case-sensitive substring test. Example: "gold_subscription_month" is a subscription,
            // while "coins_100" or an ID containing only "Subscription" is a one-time purchase.
            Plugin.InAppBilling.ItemType productType =
                productId.IndexOf("subscription") > -1
                ? Plugin.InAppBilling.ItemType.Subscription
                : Plugin.InAppBilling.ItemType.InAppPurchase;

            if (!CrossInAppBilling.IsSupported)
            {
                await page.DisplayAlert(AppResources.AlertTitle, AppResources.ErrorBody, AppResources.AlertOKBtn);
            }

            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    await page.DisplayAlert(AppResources.AlertTitle, AppResources.NetworkErrorBody, AppResources.AlertOKBtn);
                }
                
                //try to purchase item
                var purchase = await billing.PurchaseAsync(productId, productType, paymentId, null, null);

                //possibility that a null came through.
                if (purchase == null || purchase.State != Plugin.InAppBilling.PurchaseState.Purchased)
                {
                    // Any state other than Purchased counts as failure, and nothing is reported,
                    // finalized or consumed.
                    await page.DisplayAlert(AppResources.AlertTitle, AppResources.ErrorBody, AppResources.AlertOKBtn);
                    return;
                }
                string signature = purchase.Signature;
                string transactionId = purchase.TransactionIdentifier;
                // Every platform other than iOS takes this branch, reporting the purchase's own
                // JSON as the signed data.
                if (Device.RuntimePlatform != "iOS")
                {
                    string signedData = purchase.OriginalJson;
                    // The payload is built with single-quoted fields, and receivers of IAP_v2 must
                    // parse it in that form.
                    MessagingCenter.Send((object)this, "IAP_v2",
                            "{ 'platform': 'google', 'signedData': '" + signedData +
                            "', 'signature': '" + signature +
                            "', 'productId': '" + productId +
                            "', 'transactionId': '" + transactionId + 
                            "', 'paymentId': '" + paymentId +
                            "' }"
                        );

                    // Subscriptions are finalized by transaction ID; one-time items are consumed
                    // instead.
                    if (productType == ItemType.Subscription)
                    {
                        await billing.FinalizePurchaseAsync(new[] { purchase.TransactionIdentifier });
                    }
                    else
                    {
                        //You must consume on Android in order to purchase the same item again.
                        await billing.ConsumePurchaseAsync(purchase.ProductId, purchase.TransactionIdentifier);
                    }
                }
                else if (Device.RuntimePlatform == "iOS")
                {
                    // On iOS the signed data is the receipt held by the billing connection, not
                    // JSON from the purchase.
                    string signedData = billing.ReceiptData; // Base64EncodedString
                    MessagingCenter.Send((object)this, "IAP_v2",
                           "{ 'platform': 'apple', 'signedData': '" + signedData +
                           "', 'signature': '" + signature +
                           "', 'productId': '" + productId +
                           "', 'transactionId': '" + transactionId +
                           "', 'paymentId': '" + paymentId +
                           "' }"
                       );
				}
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // The cancel message goes out for every purchase error, not only user
                // cancellation; other errors are then rethrown once finally has disconnected.
                MessagingCenter.Send((object)this, "IAP_v2", "'cancel'");
                //Billing Exception handle this based on the type
                if (purchaseEx.PurchaseError != PurchaseError.UserCancelled)
                    throw purchaseEx;
            }
            catch (System.Exception e)
            {
                await page.DisplayAlert(AppResources.AlertTitle, AppResources.ErrorBody, AppResources.AlertOKBtn);
                MessagingCenter.Send<object, string>(new object(), "SendErrorLog", e.ToString());
            }
            finally
            {
                // Runs on success, on the early return and after both catches, so every connection
                // attempt is paired with a disconnect.
                await billing.DisconnectAsync();
            }
        }
    }
}
