// Stand-in for Android's media store and content resolver (Android.Provider, Android.Database,
// Android.Content.ContentResolver), bitmaps and the media metadata reader (Android.Graphics,
// Android.Media): the phone's storage folder is the media store; thumbnails and durations come
// from Debian's ffmpeg and ffprobe.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Stubs;

namespace Stubs
{
    // The media store over the phone's storage: every image and video file under it is a row, with
    // an id that stays the same for the phone's run.
    public static class MediaDb
    {
        public const string Images = "content://media/external/images/media";
        public const string Videos = "content://media/external/video/media";
        const string Files = "content://media/external/file";
        static readonly string[] ImageTypes = { ".jpg", ".jpeg", ".png", ".gif", ".webp" };
        static readonly string[] VideoTypes = { ".mp4", ".mov", ".3gp", ".mkv", ".webm" };
        static readonly Dictionary<string, long> ids = new Dictionary<string, long>();
        static readonly Dictionary<long, string> paths = new Dictionary<long, string>();

        static string CollectionOf(string path)
        {
            var type = Path.GetExtension(path).ToLowerInvariant();
            return ImageTypes.Contains(type) ? Images : VideoTypes.Contains(type) ? Videos : Files;
        }

        // The store's ids are kept in the phone's storage, as a device keeps them between runs.
        static string Table => Path.Combine(Phone.Storage, "data", "media-ids");

        static void Load()
        {
            if (ids.Count == 0 && File.Exists(Table))
                foreach (var row in File.ReadAllLines(Table).Select(l => l.Split('\t')))
                    paths[ids[row[1]] = long.Parse(row[0], CultureInfo.InvariantCulture)] = row[1];
        }

        static long IdOf(string path)
        {
            lock (ids)
            {
                Load();
                if (!ids.TryGetValue(path, out var id))
                {
                    ids[path] = id = ids.Count + 1;
                    paths[id] = path;
                    File.AppendAllText(Table, $"{id}\t{path}\n");
                }
                return id;
            }
        }

        public static Android.Net.Uri UriFor(string path) => Android.Net.Uri.Parse(CollectionOf(path) + "/" + IdOf(path));

        public static string PathOf(Android.Net.Uri uri)
        {
            lock (ids)
            {
                Load();
                // A URI outside the media collections resolves by its last segment alone, so any
                // content URI that ends in a known id opens that file; Android routes such URIs to
                // their own provider.
                return long.TryParse(uri.LastPathSegment, out var id) && paths.TryGetValue(id, out var path)
                    && (!uri.ToString().StartsWith("content://media/external/") || uri.ToString().StartsWith(CollectionOf(path))) ? path : null;
            }
        }

        public static List<Dictionary<string, string>> Rows(Android.Net.Uri uri)
        {
            var text = uri.ToString();
            IEnumerable<string> files;
            if (text == Images || text == Videos)
                files = Directory.EnumerateFiles(Phone.ExternalStorage, "*", SearchOption.AllDirectories)
                    .Where(f => CollectionOf(f) == text).OrderBy(f => f, StringComparer.Ordinal);
            else
                files = new[] { PathOf(uri) }.Where(f => f != null);
            // Only these five columns exist; the real media store has many more, such as size,
            // width and duration.
            return files.Where(File.Exists).Select(f => new Dictionary<string, string>
            {
                ["_id"] = IdOf(f).ToString(CultureInfo.InvariantCulture),
                ["_display_name"] = Path.GetFileName(f),
                ["_data"] = f,
                ["date_modified"] = new DateTimeOffset(File.GetLastWriteTimeUtc(f)).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture),
                ["mime_type"] = (CollectionOf(f) == Images ? "image/" : "video/") + Path.GetExtension(f).TrimStart('.').ToLowerInvariant().Replace("jpg", "jpeg"),
            }).ToList();
        }

        public static Android.Net.Uri Insert(Android.Net.Uri collection, Dictionary<string, string> values)
        {
            // Only the display name is read, and any collection other than images lands in Movies,
            // whereas the media store also honours a relative path and MIME type given in the
            // values.
            var folder = Path.Combine(Phone.ExternalStorage, collection.ToString() == Images ? "Pictures" : "Movies");
            Directory.CreateDirectory(folder);
            var name = values["_display_name"];
            var path = Path.Combine(folder, name);
            for (int n = 1; File.Exists(path); n++)
                path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)} ({n}){Path.GetExtension(name)}");
            File.Create(path).Dispose();
            return Android.Net.Uri.Parse(collection + "/" + IdOf(path));
        }
    }

    // Debian's ffmpeg and ffprobe, run for the media store and the video transcoder.
    public static class Ffmpeg
    {
        public static (int exit, byte[] output) Run(string program, string arguments, Action<string> onLine = null)
        {
            var info = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                var output = new MemoryStream();
                if (onLine == null)
                    process.StandardOutput.BaseStream.CopyTo(output);
                else
                    for (string line; (line = process.StandardOutput.ReadLine()) != null; )
                        onLine(line);
                process.WaitForExit();
                return (process.ExitCode, output.ToArray());
            }
        }

        public static double Duration(string path)
        {
            var (exit, output) = Run("ffprobe", $"-v error -show_entries format=duration -of csv=p=0 \"{path}\"");
            return exit == 0 && double.TryParse(System.Text.Encoding.ASCII.GetString(output).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) ? seconds : 0;
        }

        public static Android.Graphics.Bitmap Thumbnail(string path)
        {
            var (exit, output) = Run("ffmpeg", $"-v error -i \"{path}\" -frames:v 1 -vf scale='min(512,iw)':-2 -f image2pipe -c:v mjpeg -");
            return exit == 0 && output.Length > 0 ? new Android.Graphics.Bitmap(output) : null;
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        void Close();
    }

    class Cursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<Dictionary<string, string>> rows;
        int position = -1;

        public Cursor(string[] columns, List<Dictionary<string, string>> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public int Count => rows.Count;
        public bool MoveToFirst() => (position = 0) < rows.Count;
        public bool MoveToNext() => ++position < rows.Count;
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

        public int GetColumnIndexOrThrow(string columnName)
        {
            int index = GetColumnIndex(columnName);
            return index >= 0 ? index : throw new ArgumentException("column '" + columnName + "' does not exist");
        }

        public string GetString(int columnIndex) => rows[position].GetValueOrDefault(columns[columnIndex]);
        public long GetLong(int columnIndex) => long.Parse(GetString(columnIndex), CultureInfo.InvariantCulture);
        // The rows are read when the cursor is made, so closing it holds nothing to release.
        public void Close() { }
    }
}

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        static readonly string[] AllColumns = { "_id", "_display_name", "_data", "date_modified", "mime_type" };

        // Selections of the form "column=?" are understood.
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder = null)
        {
            var rows = MediaDb.Rows(uri);
            if (selection != null)
            {
                var column = selection.Split('=')[0].Trim();
                rows = rows.Where(r => r.GetValueOrDefault(column) == selectionArgs[0]).ToList();
            }
            // The sort order is ignored; collection rows come in ordinal path order.
            return new Android.Database.Cursor(projection ?? AllColumns, rows);
        }

        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values) => MediaDb.Insert(uri, values.Values);

        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(MediaDb.PathOf(uri) ?? throw new FileNotFoundException(uri.ToString()));

        public Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(MediaDb.PathOf(uri) ?? throw new FileNotFoundException(uri.ToString()));
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class MediaColumns
        {
            public const string Id = "_id";
            public const string Data = "_data";
            public const string DisplayName = "_display_name";
            public const string DateModified = "date_modified";
            public const string MimeType = "mime_type";
        }

        public static class IMediaColumns
        {
            public const string DisplayName = MediaColumns.DisplayName;
            public const string MimeType = MediaColumns.MimeType;
        }

        static Android.Graphics.Bitmap Thumbnail(string collection, long id) => MediaDb.PathOf(Android.Net.Uri.Parse(collection + "/" + id)) is string path ? Ffmpeg.Thumbnail(path) : null;

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse(MediaDb.Images);
            }

            public static class Thumbnails
            {
                public static Android.Graphics.Bitmap GetThumbnail(Android.Content.ContentResolver resolver, long origId, Android.Media.ThumbnailKind kind, object options) => Thumbnail(MediaDb.Images, origId);
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse(MediaDb.Videos);
            }

            public static class Thumbnails
            {
                public static Android.Graphics.Bitmap GetThumbnail(Android.Content.ContentResolver resolver, long origId, Android.Media.VideoThumbnailKind kind, object options) => Thumbnail(MediaDb.Videos, origId);
            }
        }
    }
}

namespace Android.Graphics
{
    // Holds the picture's encoded bytes (JPEG, PNG, GIF or WebP).
    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat
        {
            Jpeg,
            Png,
            Webp,
        }

        public readonly byte[] Bytes;
        public Bitmap(byte[] bytes) { Bytes = bytes; }

        public async System.Threading.Tasks.Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream)
        {
            // The stored bytes are written unchanged, and format and quality are ignored, where
            // Android re-encodes the pixels.
            await stream.WriteAsync(Bytes, 0, Bytes.Length);
            return true;
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bytes = data.Skip(offset).Take(length).ToArray();
            // Only the first two bytes are looked at and the bytes stay encoded; Android's
            // BitmapFactory decodes the whole image and gives null for data it cannot decode.
            bool picture = bytes.Length > 4 && ((bytes[0] == 0xFF && bytes[1] == 0xD8) || (bytes[0] == 0x89 && bytes[1] == 'P')
                || (bytes[0] == 'G' && bytes[1] == 'I') || (bytes[0] == 'R' && bytes[1] == 'I'));
            return picture ? new Bitmap(bytes) : null;
        }
    }
}

namespace Android.Media
{
    public enum ThumbnailKind
    {
        MiniKind = 1,
    }

    public enum VideoThumbnailKind
    {
        MiniKind = 1,
    }

    public enum MetadataKey
    {
        Duration = 9,
    }

    public class MediaMetadataRetriever : Java.Lang.Object
    {
        string path;

        public Task SetDataSourceAsync(Android.Content.Context context, Android.Net.Uri uri)
        {
            path = MediaDb.PathOf(uri) ?? throw new ArgumentException("no media at " + uri);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The key is ignored and the duration in milliseconds always comes back, as 2.5 s from
        /// ffprobe gives "2500"; Android answers each key and gives null when it has no value.
        /// </summary>
        public string ExtractMetadata(MetadataKey key) => ((long)(Ffmpeg.Duration(path) * 1000)).ToString(CultureInfo.InvariantCulture);
        public void Release() => path = null;
    }
}
