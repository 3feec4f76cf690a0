/*
 * Plain data carriers for downloads and a media gallery: event arguments report whether a file was
 * saved, and response shapes describe gallery listings and media streams.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CustomRenderer
{
    public class DownloadEventArgs : EventArgs
    {
        /// <summary>
        /// True only when built with the second constructor and a non-null native URI.
        /// </summary>
        public bool hasNativeUri => NativeUri != null;
        public string FilePath = string.Empty;
        public bool isNewFile;
        public bool FileSaved;
        public object NativeUri;
        public Exception exception;

        /// <summary>
        /// Used for failure or plain-path results, so NativeUri stays null.
        /// </summary>
        public DownloadEventArgs(bool fileSaved, string filePath, Exception e = null, bool isNewFile = true)
        {
            FileSaved = fileSaved;
            FilePath = filePath;
            exception = e;
            this.isNewFile = isNewFile;
        }

        /// <summary>
        /// Used when the platform supplies its own URI object, so exception stays null.
        /// </summary>
        public DownloadEventArgs(bool fileSaved, string filePath, object nativeUri, bool isNewFile = true)
        {
            FileSaved = fileSaved;
            FilePath = filePath;
            NativeUri = nativeUri;
            this.isNewFile = isNewFile;
        }
    }

    public class MediaData
    {
        public string id;
        public EMediaType type;
        public string lastModified;
    }

    public class ThumbnailBase64
    {
        public string id;
        public string base64;
        public string duration;
    }

    public class InitGalleryDataResponse
    {
        /// <summary>
        /// Both dictionaries start empty, so readers of a fresh response need no null check.
        /// </summary>
        public Dictionary<string, List<string>> folders = new Dictionary<string, List<string>>();
        public Dictionary<string, MediaData> medias = new Dictionary<string, MediaData>();
    }

    public class GetMediaStreamResponse
    {
        public Stream stream;
        public string mimeType;
        public string originalFilename;
    }


}
