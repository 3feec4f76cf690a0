/*
 * Starts one file download into a folder under a given name, and reports progress and completion
 * through events instead of a return value.
 */
using System;
using System.Net;

namespace CustomRenderer
{
    public interface IDownloader
    {
        void DownloadFile(string url, string folder, string filename, string filetype = "", string downloadType = "", string oldFilename = null);
        event EventHandler<DownloadEventArgs> OnFileDownloaded;
        event EventHandler<DownloadProgressChangedEventArgs> OnFileDownloadProgress;
    }
}
