/*
 * Feeds the device's media gallery to a hybrid web page through JavaScript calls. The gallery
 * listing is serialized to JSON and sent in pieces between start and end messages. Thumbnails are
 * requested in bulk, and each one is pushed as its task completes. A single media item is streamed
 * as base64 chunks; a video is first copied to a temporary file and compressed. Each public entry
 * point runs the storage permission check first and stops if it fails.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using CustomRenderer.Resources;
using Newtonsoft.Json;

namespace CustomRenderer
{
    public class GalleryHelper
    {
        private HybridWebViewPage page;
        IGalleryHelper galleryHelper = DependencyService.Get<IGalleryHelper>();
		IMobileFeature mobileFeature = DependencyService.Get<IMobileFeature>();
		IFileHelper fileHelper = DependencyService.Get<IFileHelper>();
		/// <summary>
		/// Maximum number of characters in each gallery JSON piece: 512 × 1024 gives 524,288.
		/// </summary>
		private int chunkSendSize = 512 * 1024;

		public GalleryHelper(HybridWebViewPage page)
        {
            this.page = page;
        }

        /// <summary>
        /// Null becomes an empty string literal; any other text is quoted and escaped so it can be
        /// spliced into script.
        /// </summary>
        private static string ToJsString(string value)
        {
            return JsonConvert.SerializeObject(value ?? "");
        }

        private async Task<bool> CheckStoragePermission()
        {
            return await PermissionManager.CheckPhotoStoragePermission(() =>
            {
                page.DisplayAlert(AppResources.AlertTitle, AppResources.PermissionBody, AppResources.AlertOKBtn);
                // Besides the alert, the page gets an explicit denial message, because the callers
                // then return without sending their end messages.
                page.Eval("window.evalFromCSharp('gallery_storage_permission_denied')");
            });

        }

		public async void InitGalleryData()
		{
			try
			{
				if (!await CheckStoragePermission())
				{
                    return;
				}
                
                var json = JsonConvert.SerializeObject(galleryHelper.GetGalleryData());
				page.Eval("window.evalFromCSharp('gallery_data_receive_start')");

				// Example: a 1,200,000-character JSON string goes out as pieces of 524,288,
				// 524,288 and 151,424 characters.
				int endIdx = 0;
                while (endIdx < json.Length)
                {
                    int chunkSize = 0;
                    if (json.Length - endIdx < chunkSendSize)
                        chunkSize = json.Length - endIdx;
                    else
                        chunkSize = chunkSendSize;

                    string charactersChunk = json.Substring(endIdx, chunkSize);
                    page.Eval("window.evalFromCSharp('gallery_data_receive_chunk', " + ToJsString(charactersChunk) + ")");
                    endIdx += chunkSendSize;
                }
            }
            catch (Exception e)
            {
                if (e != null)
                {
                    MessagingCenter.Send<object, string>(new object(), "SendErrorLog", e.ToString());
                }
            }
			// Runs after success and after a caught exception; only the permission-denied return
			// skips it.
			page.Eval("window.evalFromCSharp('gallery_data_receive_end')");
		}
        
        public async void GetThumbnails(string json)
        {
			if (!await CheckStoragePermission())
			{
				return;
			}
			try
            {
				var data = JsonConvert.DeserializeObject<List<MediaData>>(json);
				// Each task yields one thumbnail. The loop below does not await them, so this
				// method returns while thumbnails are still being produced, and the catch covers
				// only parsing and this call.
				List<Task<ThumbnailBase64>> taskList = galleryHelper.GetThumbnails(data);

                for (int i = 0; i < taskList.Count; i++)
                {
                    // Continuations fire in completion order, so thumbnails reach the page in any
                    // order and are matched by their id.
                    taskList[i].ContinueWith(task =>
                    {
                        // A faulted task, or one that yields null for its item, sends nothing.
                        if (task.IsCompletedSuccessfully && task.Result != null)
                        {
                            ThumbnailBase64 result = task.Result;

                            page.Eval("window.evalFromCSharp('receive_thumbnail', { id: " + ToJsString(result.id) + ", base64: " + ToJsString(result.base64) + ", duration: " + ToJsString(result.duration) + " })");
                        }
                    });
                }
            }
            catch (Exception e)
            {
                if (e != null)
                {
                    MessagingCenter.Send<object, string>(new object(), "SendErrorLog", e.ToString());
                }
            }
        }
        
        public async void GetMediaBinaryData(string json)
        {
			if (!await CheckStoragePermission())
			{
				return;
			}
			Stream stream = null;
			string tempVideoPath = null, encodeVideoPath = null;
			try
			{
				// The JSON describes one gallery item; its id and type are echoed back to the page
				// in the start message.
				MediaData getData = JsonConvert.DeserializeObject<MediaData>(json);

				var streamResponse = await galleryHelper.GetMediaStream(getData);
				if(streamResponse == null)
                {
                    // A null response leaves without sending any end message; finally still runs,
                    // but there is nothing to release.
                    return;
                }

				stream = streamResponse.stream;
				var mimeType = streamResponse.mimeType;

                if (getData.type == EMediaType.Video)
                {
					// The source is copied to a temporary file, under its original name, so the
					// compressor can read it from a path.
					tempVideoPath = Path.Combine(fileHelper.CreateVideoDirectory(), streamResponse.originalFilename);
					using var tempVideoStream = File.Create(tempVideoPath);
					await stream.CopyToAsync(tempVideoStream);
					// Closed explicitly rather than left to the using declaration at block end, so
					// the data is flushed before the compressor opens the file.
					tempVideoStream.Close();
                    stream.Close();


					encodeVideoPath = fileHelper.CreateNewVideoPath();
					page.Eval("window.evalFromCSharp('media_binary_convert_start')");
					bool success = await mobileFeature.CompressVideo(tempVideoPath, encodeVideoPath, (double progress) =>
						{
							// Invariant formatting keeps the decimal point a period even in
							// comma-decimal locales, so the script stays valid JavaScript.
							page.Eval(FormattableString.Invariant($"window.evalFromCSharp('media_binary_convert_progress', {progress})"));
						}
					);

					if (success && File.Exists(encodeVideoPath))
					{
						stream = new FileStream(encodeVideoPath, FileMode.Open, FileAccess.Read);
					}
					else
					{
						// A compression failure ends only the convert phase: no receive messages
						// are sent, and finally deletes both files.
						page.Eval("window.evalFromCSharp('media_binary_convert_end')");
						return;
					}

					mimeType = "video/mp4";
				}

                // Estimated base64 length, since 3 bytes become 4 characters. Example: 3,000,000
                // bytes gives 4,000,000. A padded final chunk can make the real count a little
                // larger; 3,000,001 bytes estimates about 4,000,001 but encodes to 4,000,004.
                var totalByte = stream.Length * (4.0 / 3.0);

				page.Eval(FormattableString.Invariant($"window.evalFromCSharp('media_binary_receive_start', {{ id: {ToJsString(getData.id)}, type: {(int)getData.type}, mimeType: {ToJsString(mimeType)}, totalSize: {totalByte} }})"));

				// 786,432 bytes is a multiple of 3, so each full chunk encodes to 1,048,576
				// characters with no padding, and the page can join the chunks into one valid
				// base64 string. Any new size must stay a multiple of 3.
				int chunkSize = 768 * 1024;
				byte[] buffer = new byte[chunkSize];

				int read = 0;
				while ((read = await stream.ReadAsync(buffer, 0, chunkSize)) > 0)
				{
					// A short read is topped up from the stream, so only the last chunk can be
					// shorter than chunkSize and padded.
					int more;
					while (read < chunkSize && (more = await stream.ReadAsync(buffer, read, chunkSize - read)) > 0)
					{
						read += more;
					}
					var charactersChunk = "";
					if (read == chunkSize)
					{
						charactersChunk = Convert.ToBase64String(buffer);
					}
					else
					{
						// The tail is copied to an exact-length array because encoding the whole
						// buffer would include leftover bytes from the previous chunk.
						var temp = new byte[read];
						Array.Copy(buffer, 0, temp, 0, read);
						charactersChunk = Convert.ToBase64String(temp);
					}
					page.Eval("window.evalFromCSharp('media_binary_receive_chunk', '" + charactersChunk + "')");
				}
			}
			catch (Exception e)
			{
				if (e != null)
				{
					MessagingCenter.Send<object, string>(new object(), "SendErrorLog", e.ToString());
				}

                _ = page.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.CompressErrorBody, AppResources.AlertOKBtn);
            }
			finally
			{
				// However the transfer ends, the stream is closed and both video copies are removed.
				stream?.Close();
				foreach (var path in new[] { tempVideoPath, encodeVideoPath })
				{
					if (path != null && File.Exists(path))
					{
						File.Delete(path);
					}
				}
			}
            // Sent after success and after a caught exception, but not after the early returns for
            // a null stream or a failed compression.
            page.Eval("window.evalFromCSharp('media_binary_receive_end')");
        }
    }
}
