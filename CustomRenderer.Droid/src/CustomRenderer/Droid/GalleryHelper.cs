/*
 * Reads the device's image and video collections from MediaStore and serves thumbnails and content
 * streams for them. GetGalleryData runs one query per media type and groups the media ids by
 * folder path. Those ids come back as MediaData to GetThumbnails and GetMediaStream. Each id's
 * thumbnail is made once, cached as a JPEG file in a MediaThumbnails folder of app storage, and
 * returned as a data URI, with a video duration where one can be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Provider;
using Xamarin.Essentials;

namespace CustomRenderer.Droid
{
    public class GalleryHelper : IGalleryHelper
    {
        /// <summary>
        /// Cache location for thumbnails; each file is named after its media id.
        /// </summary>
        private readonly string thumbnailFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MediaThumbnails");
        /// <summary>
        /// Taken from MainActivity.Context when the helper is constructed, so that context must
        /// already be set.
        /// </summary>
        private Android.Content.ContentResolver contentResolver = MainActivity.Context.ContentResolver;

        public InitGalleryDataResponse GetGalleryData()
        {
            InitGalleryDataResponse response = new InitGalleryDataResponse();

            // Images are queried before videos into the same response, so both types share the
            // folder and media maps.
            QueryContents(response, EMediaType.Image);
            QueryContents(response, EMediaType.Video);

            return response;
        }

        /// <summary>
        /// Returns tasks that are already running, one per item in list order; a task whose
        /// thumbnail fails yields null rather than faulting. The cache folder is created first
        /// because the tasks write into it.
        /// </summary>
        public List<Task<ThumbnailBase64>> GetThumbnails(List<MediaData> list)
        {
            if (!Directory.Exists(thumbnailFolderPath))
            {
                Directory.CreateDirectory(thumbnailFolderPath);
            }

            List<Task<ThumbnailBase64>> responses = new List<Task<ThumbnailBase64>>();

            try
            {
                foreach (MediaData data in list)
                {
                    responses.Add(GetThumbnailBase64(data.type, data.id));
                }

                return responses;
            }
            catch (Exception)
            {
                // Null is returned only if starting the tasks throws, for example when list is
                // null.
                return null;
            }
        }

        public async Task<GetMediaStreamResponse> GetMediaStream(MediaData data)
        {
            Android.Net.Uri uri;

            if (data.type == EMediaType.Video)
            {
                uri = MediaStore.Video.Media.ExternalContentUri;
            }
            else
            {
                uri = MediaStore.Images.Media.ExternalContentUri;
            }

            // Appending the id to the collection URI gives a content URI for that one row.
            uri = Android.Net.Uri.WithAppendedPath(uri, data.id);

            string[]       projection = { MediaStore.MediaColumns.Data,
                                          MediaStore.MediaColumns.MimeType,
                                          MediaStore.MediaColumns.DisplayName };

            ICursor cursor = contentResolver.Query(uri, projection, null, null, null);

            // With no matching row, the result is null.
            if (cursor.Count > 0)
            {
                cursor.MoveToFirst();

                string originalPath     = GetColumnValue(cursor, MediaStore.MediaColumns.Data);
                string mimeType         = GetColumnValue(cursor, MediaStore.MediaColumns.MimeType);
                string originalFilename = GetColumnValue(cursor, MediaStore.MediaColumns.DisplayName);
                cursor.Close();

                // The stream is opened on the content URI, not the file path, and is returned
                // open, so the caller has to close it.
                return new GetMediaStreamResponse()
                {
                    stream           = contentResolver.OpenInputStream(uri),
                    mimeType         = mimeType,
                    originalFilename = originalFilename,
                };
            }

            cursor.Close();
            return null;
        }

        /// <summary>
        /// Reads a column of the cursor's current row as a string; the column must be in the
        /// query's projection.
        /// </summary>
        private string GetColumnValue(ICursor cursor, string columnName)
        {
            return cursor.GetString(cursor.GetColumnIndex(columnName));
        }

        private void QueryContents(InitGalleryDataResponse response, EMediaType type)
        {
            Android.Net.Uri uri;

            if (type == EMediaType.Video)
            {
                uri = MediaStore.Video.Media.ExternalContentUri;
            }
            else
            {
                uri = MediaStore.Images.Media.ExternalContentUri;
            }

            string[] projection = { MediaStore.MediaColumns.Id,
                                    MediaStore.MediaColumns.DisplayName,
                                    MediaStore.MediaColumns.Data,
                                    MediaStore.MediaColumns.DateModified };

            // Rows come in the provider's default order; each row adds its id to its folder list
            // and a MediaData entry keyed by the same id.
            ICursor cursor = contentResolver.Query(uri, projection, null, null);

            while (cursor.MoveToNext())
            {
                string id           = GetColumnValue(cursor, MediaStore.MediaColumns.Id);
                string originalPath = GetColumnValue(cursor, MediaStore.MediaColumns.Data);
                string lastModified = GetColumnValue(cursor, MediaStore.MediaColumns.DateModified);

                // The folder is the path text up to its last slash, e.g.
                // "/storage/DCIM/Camera/a.jpg" gives "/storage/DCIM/Camera/". A row without a path
                // goes into the folder "".
                int    pathEndIndex = (originalPath ?? "").LastIndexOf('/') + 1;
                string folder       = (originalPath ?? "").Substring(0, pathEndIndex);

                // Folder lists are created on first use, so each folder key holds at least one id.
                if (!response.folders.ContainsKey(folder))
                {
                    response.folders.Add(folder, new List<string>());
                }

                response.folders[folder].Add(id);
                response.medias.Add(id, new MediaData()
                {
                    id           = id,
                    type         = type,
                    lastModified = lastModified,
                });
            }

            cursor.Close();
        }

        private async Task<ThumbnailBase64> GetThumbnailBase64(EMediaType type, string id)
        {
            try
            {
                string thumbnailPath = System.IO.Path.Combine(thumbnailFolderPath, $"{id}.jpg");
                byte[] bytes;

                // A cached file is reused as is, so a thumbnail is generated at most once per id
                // while its cache file exists.
                if (File.Exists(thumbnailPath))
                {
                    bytes = await File.ReadAllBytesAsync(thumbnailPath);
                }
                else
                {
                    Bitmap bitmap;

                    if (type == EMediaType.Video)
                    {
                        // MediaStore ids are numeric; an id that does not parse throws, and the
                        // task returns null.
                        bitmap = MediaStore.Video.Thumbnails.GetThumbnail(
                            contentResolver, long.Parse(id), VideoThumbnailKind.MiniKind, null);
                    }
                    else
                    {
                        bitmap = MediaStore.Images.Thumbnails.GetThumbnail(
                            contentResolver, long.Parse(id), ThumbnailKind.MiniKind, null);
                    }

                    MemoryStream stream = new MemoryStream();
                    // The mini thumbnail is encoded as JPEG at quality 90 and then written to the
                    // cache.
                    await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, 90, stream);
                    bytes = stream.ToArray();
                    stream.Close();

                    await File.WriteAllBytesAsync(thumbnailPath, bytes);
                }

                string duration = null;

                // Duration is read only for videos, as MediaMetadataRetriever's duration string in
                // milliseconds. If it cannot be read, it stays null and the thumbnail is still
                // returned.
                if (type == EMediaType.Video)
                {
                    try
                    {
                        MediaMetadataRetriever retriever = new MediaMetadataRetriever();
                        await retriever.SetDataSourceAsync(MainActivity.Context,
                            Android.Net.Uri.WithAppendedPath(MediaStore.Video.Media.ExternalContentUri, id));

                        duration = retriever.ExtractMetadata(MetadataKey.Duration);
                        retriever.Release();
                    }
                    catch (Exception)
                    {

                    }
                }

                // The prefix turns the bytes into a JPEG data URI that an image view can load
                // directly.
                string base64 = Convert.ToBase64String(bytes);

                return new ThumbnailBase64()
                {
                    id       = id,
                    base64   = "data:image/jpeg;base64," + base64,
                    duration = duration,
                };
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }
        }
    }
}
