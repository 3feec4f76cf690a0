// Stand-ins for Plugin.Permissions (the phone's answer), Plugin.InAppBilling (the store answers
// unpaid; only a test's own call makes it answer paid) and Plugin.StoreReview (opens the store
// page).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Stubs;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown,
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(params string[] names) { Names = names; }
        public string[] Names { get; }
    }

    public class StoragePermission : BasePermission
    {
        public StoragePermission() : base("android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE") { }
    }

    public class PhotosPermission : BasePermission
    {
        public PhotosPermission() : base("android.permission.READ_EXTERNAL_STORAGE") { }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        const int RequestCode = 25;
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
        TaskCompletionSource<PermissionStatus> pending;

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(new T().Names.All(n => AndroidX.Core.Content.ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity, n) == Android.Content.PM.Permission.Granted)
                ? PermissionStatus.Granted : PermissionStatus.Denied);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            pending = new TaskCompletionSource<PermissionStatus>();
            AndroidX.Core.App.ActivityCompat.RequestPermissions(Xamarin.Essentials.Platform.CurrentActivity, new T().Names, RequestCode);
            return pending.Task;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode != RequestCode || pending == null) return;
            pending.TrySetResult(grantResults.All(r => r == Android.Content.PM.Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
            pending = null;
        }
    }
}

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription,
    }

    public enum PurchaseState
    {
        Unknown,
        Purchased,
        Canceled,
    }

    public enum PurchaseError
    {
        GeneralError,
        UserCancelled,
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString()) { PurchaseError = error; }
        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string TransactionIdentifier { get; set; }
        public PurchaseState State { get; set; }
        public string OriginalJson { get; set; }
        public string Signature { get; set; }
    }

    public static class CrossInAppBilling
    {
        public static bool IsSupported => true;
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        // The store stand-in answers unpaid; only a test sets this to make it answer paid.
        public static bool AnswerPaid { get; set; }

        public string ReceiptData => null;

        /// <summary>
        /// Connects at once and always succeeds, ignoring enablePendingPurchases. The real plugin
        /// binds to the Play billing service and can fail to connect.
        /// </summary>
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null)
        {
            Phone.Print($"billing purchase {productId} {itemType} {obfuscatedAccountId} -> {(AnswerPaid ? "paid" : "unpaid")}");
            if (!AnswerPaid)
                return Task.FromResult<InAppBillingPurchase>(null);
            var order = "GPA." + Guid.NewGuid().ToString("N");
            return Task.FromResult(new InAppBillingPurchase
            {
                ProductId = productId,
                TransactionIdentifier = order,
                State = PurchaseState.Purchased,
                OriginalJson = $"{{\"orderId\":\"{order}\",\"productId\":\"{productId}\",\"purchaseState\":0}}",
                Signature = Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
            });
        }

        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier)
        {
            Phone.Print("billing finalize " + string.Join(" ", transactionIdentifier));
            // Every transaction id is reported finalized with success, whereas the store can
            // report a failure for each id separately.
            return Task.FromResult(transactionIdentifier.Select(t => (t, true)));
        }

        public Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier)
        {
            Phone.Print($"billing consume {productId} {transactionIdentifier}");
            return Task.FromResult(true);
        }
    }
}

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }

    public class StoreReviewImplementation
    {
        /// <summary>
        /// Returns at once and shows nothing, unlike the real plugin, which launches the store's
        /// in-app review flow.
        /// </summary>
        public Task RequestReview(bool testMode = false) => Task.CompletedTask;

        public void OpenStoreReviewPage(string appId) =>
            Xamarin.Essentials.Platform.CurrentActivity.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appId)));
    }
}
