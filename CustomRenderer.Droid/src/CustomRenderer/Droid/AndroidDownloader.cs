/*
 * Downloads a file from a URL into local storage and reports the outcome through two events, with
 * the storage and media-registration steps chosen by Android API level. DownloadFile picks a
 * target folder: DCIM/Camera by default, or a private ".Download" folder under the personal folder
 * above API 28. It may report an existing older file instead of downloading, and otherwise starts
 * an asynchronous WebClient download. Progress is forwarded as it arrives; Completed then reports
 * a temp file as is, broadcasts a media scan, or copies the file into MediaStore and deletes the
 * local copy. The fields downloadType, pathToNewFile and fileType carry one call's state from
 * DownloadFile to Completed, so downloads must run one at a time.
 */
using System;
using System.IO;
using System.Net;
using CustomRenderer;
using CustomRenderer.Droid;
using System.ComponentModel;
using Java.Lang;
using Android.Content;
using Android.Net;
using Android.Database;
using Xamarin.Essentials;
using Android.OS;
using Android.Provider;

namespace CustomRenderer.Droid
{
    public class AndroidDownloader : IDownloader
    {
        /// <summary>
        /// Carries a success flag and the file path, plus a content URI or the exception depending
        /// on the path taken.
        /// </summary>
        public event EventHandler<DownloadEventArgs> OnFileDownloaded;
        public event EventHandler<DownloadProgressChangedEventArgs> OnFileDownloadProgress;
        /// <summary>
        /// Set by DownloadFile and read by Completed; the value "tempfile" skips all media
        /// registration.
        /// </summary>
        string downloadType;
        /// <summary>
        /// Reset to null at the start of each DownloadFile, so a failure before the path is built
        /// reports a null path.
        /// </summary>
        string pathToNewFile;
        /// <summary>
        /// "image" or "video" selects the MediaStore collection above API 28; anything else,
        /// including null, falls to the video collection.
        /// </summary>
        string fileType;
        /// <summary>
        /// Above API 28 this searches the video MediaStore collection by display name rather than
        /// the disk, since Completed moves files there and deletes the local copy; on a match
        /// fileUri gets the entry's content URI, otherwise it stays null.
        /// </summary>
        private bool TryCheckFileExists(string filePath, out Android.Net.Uri fileUri)
        {
            fileUri = null;
            // API 21 to 28 falls through to the same plain file check at the end.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                return File.Exists(filePath);
            }
            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                string fileName = Path.GetFileName(filePath);
                // Matches on the bare file name only, so any video entry with that display name
                // counts as the file, whatever its folder.
                string selection = "_display_name=?";
                var cursor = Platform.AppContext.ContentResolver.Query(MediaStore.Video.Media.ExternalContentUri, null, selection, new string[] { fileName }, null);
                // A null cursor, an empty result or a failed move to the first row all count as
                // not found; the cursor is closed when present.
                if (cursor == null || cursor.Count == 0 || !cursor.MoveToFirst())
                {
                    cursor?.Close();
                    return false;
                }
                int id = cursor.GetColumnIndexOrThrow("_id");
                // Appends the first row's _id to the collection URI, e.g. _id 42 gives the
                // collection URI followed by "/42".
                fileUri = ContentUris.WithAppendedId(MediaStore.Video.Media.ExternalContentUri, cursor.GetLong(id));
                cursor.Close();
                return true;
            }
            return File.Exists(filePath);
        }

        /// <summary>
        /// Returns as soon as the download starts; the outcome arrives later through
        /// OnFileDownloaded.
        /// </summary>
        public void DownloadFile(string url, string folder, string filename, string filetype = null, string downloadType = null, string oldFilename = null)
        {
            pathToNewFile = null;
            var location = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, Android.OS.Environment.DirectoryDcim, "Camera");
            try
            {
                if (Build.VERSION.SdkInt > BuildVersionCodes.P)
                {
                    // Above API 28 the file lands in an app folder first and is moved into
                    // MediaStore by Completed.
                    location = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), ".Download");
                }
                // GetFileName strips any directories from filename, so "a/b/clip.mp4" becomes
                // "clip.mp4" inside location.
                pathToNewFile = Path.Combine(location, Path.GetFileName(filename));
                if (!string.IsNullOrEmpty(oldFilename))
                {
                    var oldPathToFile = Path.Combine(location, oldFilename);
                    if (TryCheckFileExists(oldPathToFile, out Android.Net.Uri fileUri))
                    {
                        // Reports the old file as a success, with its content URI above API 28,
                        // and skips the download entirely.
                        OnFileDownloaded?.Invoke(this, new DownloadEventArgs(true, oldPathToFile, fileUri, false));
                        return;
                    }
                }
                // Does nothing when the folder already exists.
                Directory.CreateDirectory(location);
                // Stored only after the early return, so a reused old file leaves the previous
                // call's values in place.
                this.downloadType = downloadType;
                fileType = filetype;
                // A new client per call; both handlers are attached before the download starts so
                // no event is missed.
                var webClient = new System.Net.WebClient();
                webClient.DownloadFileCompleted += Completed;
                webClient.DownloadProgressChanged += DownloadProgressCallback;
                webClient.DownloadFileAsync(new System.Uri(url), pathToNewFile);
            }
            catch (System.Exception e)
            {
                // Setup errors are also sent as a "SendErrorLog" message before the failure event.
                Xamarin.Forms.MessagingCenter.Send<object, string>(new object(), "SendErrorLog", e.Message);
                OnFileDownloaded?.Invoke(this, new DownloadEventArgs(false, pathToNewFile, e));
            }
        }

        /// <summary>
        /// Forwards the WebClient's progress args unchanged, with this downloader as sender.
        /// </summary>
        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            if (OnFileDownloadProgress != null)
            {
                OnFileDownloadProgress(this, e);
            }
        }

        /// <summary>
        /// Runs when the WebClient finishes, fails or is cancelled; as an async void handler it
        /// must catch its own exceptions, which the outer catch does.
        /// </summary>
        private async void Completed(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    // Rethrown so the catch below reports the download error as a failure.
                    throw e.Error;
                }
                // With no subscriber or no file on disk, control skips to the failure report at
                // the end.
                if (OnFileDownloaded != null && File.Exists(pathToNewFile))
                {
                    if (downloadType == "tempfile")
                    {
                        OnFileDownloaded?.Invoke(this, new DownloadEventArgs(true, pathToNewFile));
                        return;
                    }
                    if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
                    {
                        // Below API 21 a media-mounted broadcast for the whole external storage
                        // prompts a rescan.
                        Platform.AppContext.SendBroadcast(new Intent(Intent.ActionMediaMounted, Android.Net.Uri.Parse("file://" + Android.OS.Environment.ExternalStorageDirectory.Path)));
                        OnFileDownloaded(this, new DownloadEventArgs(true, pathToNewFile));
                    }
                    else if (Build.VERSION.SdkInt > BuildVersionCodes.P)
                    {
                        var resolver = Platform.AppContext.ContentResolver;
                        var contentValues = new ContentValues();
                        // The display name is the bare file name, the same key TryCheckFileExists
                        // queries later.
                        contentValues.Put(MediaStore.IMediaColumns.DisplayName, Path.GetFileName(pathToNewFile));
                        Android.Net.Uri contentUri;
                        if (fileType == "image")
                        {
                            contentValues.Put(MediaStore.IMediaColumns.MimeType, "image/*");
                            contentUri = resolver.Insert(MediaStore.Images.Media.ExternalContentUri, contentValues);
                        }
                        else if (fileType == "video")
                        {
                            contentValues.Put(MediaStore.IMediaColumns.MimeType, "video/*");
                            contentUri = resolver.Insert(MediaStore.Video.Media.ExternalContentUri, contentValues);
                        }
                        else
                        {
                            contentUri = resolver.Insert(MediaStore.Video.Media.ExternalContentUri, contentValues);
                        }
                        // Streams the downloaded file into the new MediaStore entry.
                        using (var outputStream = resolver.OpenOutputStream(contentUri))
                        using (System.IO.FileStream fs = new System.IO.FileStream(pathToNewFile, FileMode.Open, FileAccess.Read))
                        {
                            await fs.CopyToAsync(outputStream);
                        }
                        // After this the reported path no longer exists on disk, so listeners must
                        // use the content URI.
                        File.Delete(pathToNewFile);
                        OnFileDownloaded(this, new DownloadEventArgs(true, pathToNewFile, contentUri));
                    }
                    else
                    {
                        // API 21 to 28 asks the media scanner to index this single file.
                        Platform.AppContext.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, Android.Net.Uri.Parse("file://" + pathToNewFile)));
                        OnFileDownloaded(this, new DownloadEventArgs(true, pathToNewFile));
                    }
                    return;
                }
                // Reached when nobody is subscribed or the file is missing after download.
                OnFileDownloaded?.Invoke(this, new DownloadEventArgs(false, pathToNewFile));
            }
            catch (System.Exception ex)
            {
                OnFileDownloaded?.Invoke(this, new DownloadEventArgs(false, pathToNewFile, ex));
            }
        }
    }
}
