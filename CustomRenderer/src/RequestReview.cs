/*
 * Asks for an app review. iOS shows the in-app review prompt, Android opens the store listing for
 * the given package ID, and other platforms do nothing.
 */
using Xamarin.Forms;
using Plugin.StoreReview;
using Xamarin.Essentials;

namespace CustomRenderer
{
    class RequestReview
    {
        private HybridWebViewPage page;

        public RequestReview(HybridWebViewPage page)
        {
            this.page = page;
        }

        public void Open()
        {
            var platform = DeviceInfo.Platform;
            if (platform == DevicePlatform.iOS)
            {
                CrossStoreReview.Current.RequestReview();
            }
            else if (platform == DevicePlatform.Android)
            {
                CrossStoreReview.Current.OpenStoreReviewPage("com.dravavio.dravavio");
            }
        }
    }
}
