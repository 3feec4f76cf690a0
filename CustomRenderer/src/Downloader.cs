/*
 * Connects a platform download service to a hybrid web page. A download starts only after a
 * storage permission check. The service's progress and completion events become JavaScript calls
 * on the page. A caller may pass one completion callback per download; it is stored in a field,
 * run once when the finish event or a start failure arrives, then cleared.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using CustomRenderer.Resources;
using Xamarin.Forms;

namespace CustomRenderer
{
	public class Downloader
	{
		private HybridWebViewPage page;

		IDownloader downloader = DependencyService.Get<IDownloader>();

		/// <summary>
		/// Holds at most one pending callback, so calling Download again before the first download
		/// finishes replaces it.
		/// </summary>
		EventHandler<DownloadEventArgs> OnFinish;

		public Downloader(HybridWebViewPage page)
		{
			this.page = page;
			// DependencyService hands out a shared instance by default, so every Downloader built
			// also receives events for downloads that other instances started.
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

        async void OnFileDownloaded(object sender, DownloadEventArgs e)
		{
			var isNewFileStr = e.isNewFile ? "true" : "false";
			page.Eval("window.evalFromCSharp('download_finish', { \"isNewFile\": " + isNewFileStr + " })");
			if (!e.FileSaved)
            {
				if (e.exception != null)
                {
					MessagingCenter.Send<object, string>(new object(), "SendErrorLog", e.exception.ToString());
				}

				// This is awaited, so the callback below runs only after the user dismisses the
				// failure alert.
				await page.DisplayAlert(AppResources.DownloadAlertTitle, AppResources.DownloadFailedBody, AppResources.AlertOKBtn);
			}
			OnFinish?.Invoke(sender, e);
			OnFinish = null;
		}


		void OnFileDownloadProgress(object sender, DownloadProgressChangedEventArgs e)
		{
			page.Eval($"window.evalFromCSharp('download_progress', {{ \"BytesReceived\": {e.BytesReceived}, \"TotalBytesToReceive\": {e.TotalBytesToReceive} }})");
		}

		public async void Download(string url, string filename, string filetype = null, string downloadType = null, string oldFilename = null, EventHandler<DownloadEventArgs> onFinish = null)
		{
			try
			{
				if (!await CheckStoragePermission())
				{
					// On denial nothing is sent to the page, and the callback is never stored or
					// invoked.
					return;
				}

				OnFinish = onFinish;
				page.Eval("window.evalFromCSharp('download_start')");
				downloader.DownloadFile(url, "DRAVAVIO", filename, filetype, downloadType, oldFilename);
			}
			catch (Exception e)
			{
				if (e != null)
				{
					MessagingCenter.Send<object, string>(new object(), "SendErrorLog", e.ToString());
				}

				await page.DisplayAlert(AppResources.DownloadAlertTitle, AppResources.DownloadFailedBody, AppResources.AlertOKBtn);
				OnFinish?.Invoke(this, new DownloadEventArgs(false, null, e, true));
				OnFinish = null;
			}
		}
	}
}
