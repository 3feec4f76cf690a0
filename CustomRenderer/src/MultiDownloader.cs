/*
 * Starts a batch of downloads for the web page and relays the platform service's batch progress
 * and completion back as JavaScript calls and alerts. The batch arrives as a JSON list. It is
 * parsed, passes a storage permission check and is handed to the service in one call. Results come
 * back only through the two event handlers wired in the constructor.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using CustomRenderer.Resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CustomRenderer
{
    public class MultiDownloader
    {
        private HybridWebViewPage page;

        IMultiDownloader downloader = DependencyService.Get<IMultiDownloader>();

        public MultiDownloader(HybridWebViewPage page)
        {
            this.page = page;
            // DependencyService returns a shared instance by default, so each MultiDownloader
            // created subscribes again and reports every batch.
            downloader.OnFileDownloaded += OnFileDownloaded;
            downloader.OnFileDownloadProgress += OnFileDownloadProgress;
        }

        private async Task<bool> CheckStoragePermission()
        {
            return await PermissionManager.CheckPhotoStoragePermission(
                () =>
                 page.DisplayAlert(AppResources.AlertTitle, AppResources.PermissionBody, AppResources.AlertOKBtn)
            );

        }

        void OnFileDownloaded(object sender, DownloadProgressEventArgs e)
        {
            
            // The finish message is sent before the outcome is checked, so the page hears it on
            // success and failure alike.
            page.Eval("window.evalFromCSharp('multi_download_finish')");

            // Success needs both a fully completed batch and at least one saved file. Otherwise
            // the failure alert shows the tally; for example, 3 of 5 saved reads (3/5).
            if (e.isCompletedAll && e.successCount > 0)
            {
                page.DisplayAlert(AppResources.DownloadAlertTitle, AppResources.DownloadSuccessBody, AppResources.AlertOKBtn);
            }
            else
            {
                page.DisplayAlert(AppResources.DownloadAlertTitle, $"{AppResources.DownloadFailedBody}({e.successCount}/{e.totalCount})", AppResources.AlertOKBtn);
                
                if(e.exception != null)
                {
                    MessagingCenter.Send<object, string>(new object(), "SendErrorLog", e.exception.ToString());
                }
            }
        }

        void OnFileDownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            // Invariant formatting keeps a fractional progress such as 0.5 from being written as
            // 0,5 in comma-decimal locales. The page's compCount field carries successCount.
            page.Eval(FormattableString.Invariant($"window.evalFromCSharp('multi_download_progress', {{ \"totalCount\": {e.totalCount}, \"compCount\": {e.successCount}, \"progress\": {e.progress} }})"));
        }

        public async void Downloads(string json)
        {
            try
            {
                if (string.IsNullOrEmpty(json))
                {
                    await page.DisplayAlert(AppResources.ErrorAlertTitle, GlobalModule.CombineErrorCode(AppResources.ErrorBody, GlobalModule.PublicErrorCode.APP_ERR_DATA_INVALID), AppResources.AlertOKBtn);
                    return;
                }

                // Parsed before the permission check, so malformed JSON is logged and alerted
                // without a storage prompt.
                var downloadDatas = JsonConvert.DeserializeObject<List<DownloadData>>(json);

                if (!await CheckStoragePermission())
                {
                    return;
                }

                page.Eval("window.evalFromCSharp('multi_download_start')");
                // Hands off the whole list and returns; completion arrives later through
                // OnFileDownloaded.
                downloader.DownloadFiles(downloadDatas);
            }
            catch (Exception e)
            {
                if (e != null)
                {
                    MessagingCenter.Send<object, string>(new object(), "SendErrorLog", e.ToString());
                }

                _ = page.DisplayAlert(AppResources.DownloadAlertTitle, AppResources.DownloadFailedBody, AppResources.AlertOKBtn);
            }
        }
    }
}
