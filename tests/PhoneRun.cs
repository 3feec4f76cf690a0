/*
 * Runs the phone as a child dotnet process on Phone.dll from the test output folder, with new
 * temporary storage and web folders for each instance. The actions go to its standard input, and
 * Run returns standard output followed by standard error. Serve and Put place files in the web
 * folder and on the phone's sdcard before Run. Lines and Events pick the printed output apart.
 * Video and Picture make test media with ffmpeg once per test process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Tests
{
    /// <summary>
    /// Starts the phone program on its own storage and web folders, types the actions in and
    /// returns what the phone printed.
    /// </summary>
    public sealed class PhoneRun
    {
        /// <summary>
        /// One instance can Run several times and keeps the same storage, so a later run sees files
        /// left by an earlier one.
        /// </summary>
        public readonly string Storage = Directory.CreateTempSubdirectory("phone-test").FullName;
        public readonly string Web = Directory.CreateTempSubdirectory("web-test").FullName;
        public string Sdcard => Path.Combine(Storage, "sdcard");
        /// <summary>
        /// This is the private files folder of package customrenderer.droid under the storage root;
        /// the share and download temp files land in its .Download folder.
        /// </summary>
        public string Files => Path.Combine(Storage, "data", "customrenderer.droid", "files");

        public string Run(string actions, params string[] options)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Phone.dll"), "--storage", Storage, "--web", Web }.Concat(options))
                info.ArgumentList.Add(arg);
            using var process = Process.Start(info);
            // Both streams are read before any input is written, so a child that fills its output
            // pipe cannot block while the test is still writing.
            var output = process.StandardOutput.ReadToEndAsync();
            var errors = process.StandardError.ReadToEndAsync();
            // Carriage returns are removed, so each action reaches the phone ending in a bare
            // newline.
            process.StandardInput.Write(actions.Replace("\r", ""));
            process.StandardInput.Close();
            // After 180 seconds the child is killed, and whatever was read until then is still
            // returned.
            if (!process.WaitForExit(180_000))
                process.Kill();
            // Error output is appended after all standard output rather than interleaved with it.
            return output.Result + errors.Result;
        }

        public string Serve(string path, byte[] content)
        {
            // The leading slash is trimmed because Path.Combine drops the web folder when the
            // second part is rooted.
            var file = Path.Combine(Web, path.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            return file;
        }

        public string Put(string path, byte[] content)
        {
            var file = Path.Combine(Sdcard, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            return file;
        }

        /// <summary>
        /// Splitting on newlines and trimming carriage returns lets a prefix match with either line
        /// ending. A line counts only if it starts with the prefix.
        /// </summary>
        public static string[] Lines(string output, string prefix) =>
            output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(prefix)).ToArray();

        /// <summary>
        /// The argument of each window.evalFromCSharp(NAME, ...) call, in order.
        /// </summary>
        public static string[] Events(string output) =>
            Regex.Matches(output, @"window\.evalFromCSharp\('(\w+)'").Select(m => m.Groups[1].Value).ToArray();

        /// <summary>
        /// These are filled on first use by the properties below and kept for the rest of the test
        /// process.
        /// </summary>
        static byte[] video, picture;

        /// <summary>
        /// A two-second H.264 video with a sound track, made by ffmpeg once.
        /// </summary>
        public static byte[] Video => video ??= Make("-f lavfi -i testsrc=s=160x120:d=2:r=15 -f lavfi -i sine=d=2 -c:v libx264 -pix_fmt yuv420p -c:a aac -shortest", ".mp4");

        /// <summary>
        /// One 64x48 frame of ffmpeg's test pattern, written as a JPEG.
        /// </summary>
        public static byte[] Picture => picture ??= Make("-f lavfi -i testsrc=s=64x48 -frames:v 1", ".jpg");

        static byte[] Make(string arguments, string extension)
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("media").FullName, "made" + extension);
            // The exit code is not read. If ffmpeg writes no file, ReadAllBytes throws.
            Process.Start("ffmpeg", $"-v error -y {arguments} {path}").WaitForExit();
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// ffprobe prints the chosen entries as bare CSV values. For example, stream=codec_name on
        /// the converted video gives "h264".
        /// </summary>
        public static string Probe(string path, string entries) =>
            Process.Start(new ProcessStartInfo("ffprobe", $"-v error -show_entries {entries} -of csv=p=0 {path}") { RedirectStandardOutput = true }).StandardOutput.ReadToEnd().Trim();
    }
}
