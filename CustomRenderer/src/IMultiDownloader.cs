/*
 * Downloads a batch of files described by DownloadData, raising progress and completion events
 * that share one argument type.
 */
using System;
using System.Collections.Generic;

namespace CustomRenderer
{
    public interface IMultiDownloader
    {
        void DownloadFiles(List<DownloadData> datas);
        event EventHandler<DownloadProgressEventArgs> OnFileDownloaded;
        event EventHandler<DownloadProgressEventArgs> OnFileDownloadProgress;
    }
}
