/*
 * Data shapes for batch downloads: each DownloadData describes one file, and progress events
 * report the batch's counts, fraction done and any error.
 */
using System;
using Newtonsoft.Json;

namespace CustomRenderer
{
    [Serializable]
    public class DownloadData
    {
        public string url;
        public string filename;
        public string filetype;
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        public bool isCompletedAll;
        public int totalCount;
        public int successCount;
        public float progress;
        public Exception exception;

        /// <summary>
        /// Stores each argument unchanged; e may be null when no error occurred.
        /// </summary>
        public DownloadProgressEventArgs(bool isCompletedAll, int totalCount, int successCount, float progress, Exception e)
        {
            this.isCompletedAll = isCompletedAll;
            this.totalCount = totalCount;
            this.successCount = successCount;
            this.progress = progress;
            this.exception = e;
        }
    }
}
