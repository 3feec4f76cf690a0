/*
 * Downloads a batch of files at once, one WebClient per file, and reports batch progress and
 * completion through two events. DownloadFiles resets the shared state, picks a target folder by
 * Android version, records a ProgressData for each client keyed by the client's hash code, and
 * starts each download. Each client's progress callback and completion handler look up their entry
 * by that key. Completed publishes the finished file to the gallery, then increments
 * completedCount and lets CheckAllCompleted decide between OnFileDownloaded for the whole batch
 * and OnFileDownloadProgress. Only one batch is tracked at a time, because the dictionary and
 * counter are shared.
 */
namespace CustomRenderer.Droid
{
    using Android.Content;
    using Android.OS;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using Xamarin.Forms;

    public class AndroidMultiDownloader : IMultiDownloader
    {
        /// <summary>
        /// Per-download state keyed by the WebClient's GetHashCode; its Count is the batch size
        /// used in every progress figure.
        /// </summary>
        Dictionary<int, ProgressData> progressDatas = new Dictionary<int, ProgressData>();
        /// <summary>
        /// Number of downloads that have finished, whether they succeeded or failed; it is compared
        /// with the dictionary size to detect the end of a batch.
        /// </summary>
        public int completedCount = 0;

        public event EventHandler<DownloadProgressEventArgs> OnFileDownloaded;

        public event EventHandler<DownloadProgressEventArgs> OnFileDownloadProgress;

        public void DownloadFiles(List<DownloadData> datas)
        {
            string pathToNewFolder;

            try
            {
                // Starting a new batch discards any earlier entries and resets the finished count.
                ClearData();
                
                pathToNewFolder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path,
                                               Android.OS.Environment.DirectoryDcim,
                                               "Camera");

                // Above Android 9, files go first to a hidden folder in app storage and Completed
                // later copies them into MediaStore; older versions write straight into the camera
                // folder of external storage.
                if (Build.VERSION.SdkInt > BuildVersionCodes.P)
                {
                    pathToNewFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                                                   ".Download");
                }

                Directory.CreateDirectory(pathToNewFolder);

                datas.ForEach(data =>
                {
                    WebClient client = new WebClient();

                    ProgressData progressData = new ProgressData()
                    {
                        url           = data.url,
                        filename      = data.filename,
                        filetype      = data.filetype,
                        pathToNewFile = Path.Combine(pathToNewFolder, Path.GetFileName(data.filename))
                    };

                    // Dictionary.Add throws on a duplicate key, which the catch below reports as a
                    // failed batch; downloads already started for earlier items keep running.
                    progressDatas.Add(client.GetHashCode(), progressData);

                    // Handlers are attached before DownloadFileAsync starts, so no event from this
                    // client is missed.
                    client.DownloadFileCompleted   += Completed;
                    client.DownloadProgressChanged += DownloadProgressCallback;
                    client.DownloadFileAsync      (new System.Uri(progressData.url),
                                                            progressData.pathToNewFile);
                });
            }
            catch (Exception e)
            {
                // The failure event carries the number of entries registered so far and the
                // exception, with zero successes and zero progress.
                OnFileDownloaded?.Invoke(this, new DownloadProgressEventArgs(false, 
                                                                             progressDatas.Count, 
                                                                             0, 
                                                                             0,
                                                                             e));

                if (e != null)
                {
                    MessagingCenter.Send(new object(), "SendErrorLog", e.ToString());
                }
            }
        }

        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // With a single file, the byte-level percentage from the WebClient is passed
                // through unchanged.
                if (progressDatas.Count == 1)
                {
                    float progress = e.ProgressPercentage;

                    OnFileDownloadProgress?.Invoke(
                        this,
                        new DownloadProgressEventArgs(
                            false,
                            progressDatas.Count,
                            0,
                            progress,
                            null));
                }
                else
                {
                    WebClient      client       = sender as WebClient;
                    ProgressData   progressData = null;

                    // A client that is not in the dictionary, for example after ClearData, throws
                    // here and the empty catch drops the update.
                    if (!progressDatas.TryGetValue(client.GetHashCode(), out progressData))
                    {
                        throw new Exception("APP_ERR_NOT_FOUND_DATA");
                    }

                    int   success  = 0;
                    float progress;

                    foreach (var data in progressDatas)
                    {
                        if (data.Value.isCompleted)
                        {
                            success++;
                        }
                    }

                    // With several files, progress moves only when a whole file finishes: 1 of 4
                    // finished gives 1 / 4 * 100 = 25, whatever bytes have been received.
                    progress = completedCount > 0 ? (float)completedCount / progressDatas.Count * 100 : 0;

                    OnFileDownloadProgress?.Invoke(
                        this,
                        new DownloadProgressEventArgs(
                            false,
                            progressDatas.Count,
                            success,
                            progress,
                            null));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs once per client when its download ends. Success means the file exists and was
        /// handed to the media store; otherwise the error is stored on the entry. In both cases the
        /// finished count rises. Because the method is async void, on newer Android versions the
        /// counter update waits until the stream copy is done.
        /// </summary>
        private async void Completed(object sender, AsyncCompletedEventArgs e)
        {
            ProgressData curProgressData = null;

            try
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }

                // Without a subscriber to the completion event, every file is treated as failed.
                if (OnFileDownloaded == null)
                {
                    throw new Exception("APP_ERR_NOT_READY");
                }

                WebClient client = sender as WebClient;

                if (!progressDatas.TryGetValue(client.GetHashCode(), out curProgressData))
                {
                    throw new Exception("APP_ERR_NOT_FOUND_DATA");
                }

                string pathToNewFile = curProgressData.pathToNewFile;
                string filetype      = curProgressData.filetype;

                if (!File.Exists(curProgressData.pathToNewFile))
                {
                    throw new Exception("APP_ERR_NOT_READY");
                }

                if (MainActivity.Context != null)
                {
                    // Below Android 5, a media-mounted broadcast for the whole external storage
                    // makes the gallery rescan.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
                    {
                        MainActivity.Context.SendBroadcast(new Intent(
                            Intent.ActionMediaMounted, Android.Net.Uri.Parse(
                                "file://" + Android.OS.Environment.ExternalStorageDirectory.Path)));
                    }
                    else if (Build.VERSION.SdkInt > BuildVersionCodes.P)
                    {
                        // Above Android 9, a MediaStore row is inserted, the downloaded file is
                        // copied into its output stream, and the private copy is deleted.
                        var contentResolver = MainActivity.Context.ContentResolver;
                        var values          = new ContentValues();

                        values.Put(Android.Provider.MediaStore.IMediaColumns.DisplayName, Path.GetFileName(pathToNewFile));

                        Android.Net.Uri external = null;

                        if (filetype == "image")
                        {
                            values.Put(Android.Provider.MediaStore.IMediaColumns.MimeType, "image/*");
                            external = contentResolver.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, values);
                        }
                        else if (filetype == "video")
                        {
                            values.Put(Android.Provider.MediaStore.IMediaColumns.MimeType, "video/*");
                            external = contentResolver.Insert(Android.Provider.MediaStore.Video.Media.ExternalContentUri, values);
                        }
                        else
                        {
                            // Any file type other than image or video goes into the video
                            // collection with no MIME type set.
                            external = contentResolver.Insert(Android.Provider.MediaStore.Video.Media.ExternalContentUri, values);
                        }

                        using (var outputStream = contentResolver.OpenOutputStream(external))
                        using (var fs = new System.IO.FileStream(pathToNewFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            await fs.CopyToAsync(outputStream);
                        }

                        File.Delete(pathToNewFile);
                    }
                    else
                    {
                        // Android 5 through 9 request a scan of only the downloaded file.
                        MainActivity.Context.SendBroadcast(new Intent(
                            Intent.ActionMediaScannerScanFile, Android.Net.Uri.Parse(
                                "file://" + pathToNewFile)));
                    }
                }

                // Set only after the publish step succeeded; CheckAllCompleted counts these flags
                // as successes.
                curProgressData.isCompleted = true;
            }
            catch (Exception exc)
            {
                // This is null when the error came before the lookup, such as a WebClient download
                // error. In that case the failure is stored on no entry but still counts as
                // finished.
                if(curProgressData != null)
                {
                    curProgressData.exception = exc;
                }
            }

            completedCount++;
            CheckAllCompleted();
        }

        /// <summary>
        /// Counts successful entries and derives progress from the finished count. When every entry
        /// has finished, it raises OnFileDownloaded, which is true only if all succeeded (3 of 3
        /// finished with 2 successes raises false), and then clears the batch. Otherwise it raises
        /// OnFileDownloadProgress.
        /// </summary>
        private void CheckAllCompleted()
        {
            try
            {
                int   success  = 0;
                float progress;

                foreach (var data in progressDatas)
                {
                    if (data.Value.isCompleted)
                    {
                        success++;
                    }
                }

                progress = completedCount > 0 ? (float)completedCount / progressDatas.Count * 100 : 0;

                if (completedCount == progressDatas.Count)
                {
                    if (success == completedCount)
                    {
                        OnFileDownloaded?.Invoke(this, new DownloadProgressEventArgs(true, progressDatas.Count, success, progress, null));
                    }
                    else
                    {
                        OnFileDownloaded?.Invoke(this, new DownloadProgressEventArgs(false, progressDatas.Count, success, progress, null));
                    }

                    ClearData();
                }
                else
                {
                    OnFileDownloadProgress?.Invoke(this, new DownloadProgressEventArgs(false, progressDatas.Count, success, progress, null));
                }
            }
            catch (Exception e)
            {
                OnFileDownloaded?.Invoke(this, new DownloadProgressEventArgs(false, progressDatas.Count, 0, 0, e));
            }
        }

        /// <summary>
        /// Public, and used both before a batch starts and after its final event, so late callbacks
        /// from cleared clients find no entry.
        /// </summary>
        public void ClearData()
        {
            progressDatas.Clear();
            completedCount = 0;
        }

        /// <summary>
        /// Mutable state for one download, shared by DownloadFiles, the progress callback and
        /// Completed; isCompleted marks success and exception holds the failure.
        /// </summary>
        private class ProgressData
        {
            public string    url;
            public string    filename;
            public string    filetype;
            public string    pathToNewFile;
            public bool      isCompleted;
            public Exception exception;

            public bool isError
            {
                get { return exception != null; }
            }
        }
    }
}
