/*
 * Presents the system share sheet for a link or a local file on behalf of the web page, and passes
 * video shares to a platform service. On iOS tablets the sheet is anchored to a zero-size
 * rectangle near the top-left corner; elsewhere an empty rectangle is given. A shared file is
 * deleted once the share request completes.
 */
using System;
using System.IO;
using CustomRenderer.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CustomRenderer
{
    public class Share
    {
        private HybridWebViewPage page;

        IVideoShare videoShare = DependencyService.Get<IVideoShare>();

        public Share(HybridWebViewPage page)
        {
            this.page = page;
        }

        public void ShareUri(string uri)
        {
            var shareRequest = new ShareTextRequest()
            {
                Uri = uri,
            };
            shareRequest.PresentationSourceBounds =
                DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet
                ? new System.Drawing.Rectangle(0, 20, 0, 0)
                : System.Drawing.Rectangle.Empty;

            // Not awaited, so this returns before the sheet closes, and share failures are not
            // observed here.
            Xamarin.Essentials.Share.RequestAsync(shareRequest);
        }

        public async void ShareFile(string filePath)
        {
            try
            {
                var shareImageFile = new ShareFileRequest()
                {
                    File = new ShareFile(filePath),
                };
                shareImageFile.PresentationSourceBounds =
                  DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet
                  ? new System.Drawing.Rectangle(0, 20, 0, 0)
                  : System.Drawing.Rectangle.Empty;

                // Awaited so the file is deleted only after the share request finishes. If the
                // request throws, the catch runs and the file stays.
                await Xamarin.Essentials.Share.RequestAsync(shareImageFile);

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                if (e != null)
                {
                    MessagingCenter.Send<object, string>(new object(), "SendErrorLog", e.ToString());
                }

                await page.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ErrorBody, AppResources.AlertOKBtn);
            }
        }

        public void VideoShare(EShareType shareType, string videoUrl)
        {
            videoShare.VideoShare(shareType, videoUrl);
        }

        /// <summary>
        /// A string argument binds to the overload above; any other object comes here.
        /// </summary>
        public void VideoShare(EShareType shareType, object nativeUri)
        {
            videoShare.VideoShare(shareType, nativeUri);
        }
    }
}
