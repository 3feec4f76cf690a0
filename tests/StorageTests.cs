using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The actions that save, read and convert media, through the phone's storage and the web
    /// stand-in.
    /// </summary>
    public class StorageTests
    {
        static string Js(string json) => "js " + json + "\n";

        static string Download(string file, string type, string extra = "") =>
            Js($"{{\"action\":\"download\",\"url\":\"http://files.example/media/{file}\",\"filename\":\"{file}\",\"filetype\":\"{type}\"{extra}}}");

        [Fact]
        public void DownloadSavesIntoTheGalleryAndAnOldFileIsNotFetchedAgain()
        {
            var phone = new PhoneRun();
            phone.Serve("media/clip.mp4", PhoneRun.Video);
            var output = phone.Run(Download("clip.mp4", "video") + "wait 2\n" + Download("clip.mp4", "video", ",\"oldFilename\":\"clip.mp4\"") + "wait 1\n");
            var events = PhoneRun.Events(output);
            Assert.Equal(new[] { "download_start", "download_progress", "download_finish", "download_start", "download_finish" },
                events.Where((e, i) => e != "download_progress" || events[i - 1] != "download_progress"));
            Assert.Contains("'download_finish', { \"isNewFile\": true }", output);
            Assert.Contains("'download_finish', { \"isNewFile\": false }", output);
            Assert.Single(PhoneRun.Lines(output, "web GET http://files.example/media/clip.mp4"));
            Assert.Equal(PhoneRun.Video, File.ReadAllBytes(Path.Combine(phone.Sdcard, "Movies", "clip.mp4")));
            Assert.False(File.Exists(Path.Combine(phone.Files, ".Download", "clip.mp4")));
        }

        [Fact]
        public void ADownloadThatFailsFinishesAndShowsTheFailedAlert()
        {
            var output = new PhoneRun().Run(Download("missing.mp4", "video") + "wait 1\n");
            Assert.Contains("'download_finish', { \"isNewFile\": true }", output);
            Assert.Contains("alert \"Download\" \"The download failed.\" [OK]", output);
        }

        [Theory]
        [InlineData("28")]
        [InlineData("27")]
        public void BelowApiLevel29ADownloadGoesToTheCameraFolderAndIsScanned(string api)
        {
            var phone = new PhoneRun();
            phone.Serve("media/clip.mp4", PhoneRun.Video);
            var output = phone.Run(Download("clip.mp4", "video") + "wait 2\n", "--api", api);
            var saved = Path.Combine(phone.Sdcard, "DCIM", "Camera", "clip.mp4");
            Assert.Contains("broadcast Intent { act=android.intent.action.MEDIA_SCANNER_SCAN_FILE dat=file://" + saved + " }", output);
            Assert.Equal(PhoneRun.Video, File.ReadAllBytes(saved));
        }

        [Fact]
        public void BelowApiLevel21ADownloadRescansTheStorageAndAnOldFileIsFoundOnDisk()
        {
            var phone = new PhoneRun();
            phone.Serve("media/clip.mp4", PhoneRun.Video);
            var output = phone.Run(Download("clip.mp4", "video") + "wait 2\n" + Download("clip.mp4", "video", ",\"oldFilename\":\"clip.mp4\"") + "wait 1\n", "--api", "19");
            Assert.Contains("broadcast Intent { act=android.intent.action.MEDIA_MOUNTED dat=file://" + phone.Sdcard + " }", output);
            Assert.Contains("'download_finish', { \"isNewFile\": false }", output);
            Assert.Single(PhoneRun.Lines(output, "web GET http://files.example/media/clip.mp4"));
        }

        static string Multi(params string[] files) =>
            Js("{\"action\":\"download_multi\",\"data\":[" + string.Join(",", files.Select(f => $"{{\"url\":\"http://files.example/media/{f}\",\"filename\":\"{f}\",\"filetype\":\"{(f.EndsWith(".jpg") ? "image" : "video")}\"}}")) + "]}") + "wait 2\n";

        [Fact]
        public void DownloadMultiSavesEveryFileAndCountsTheOnesThatFail()
        {
            var phone = new PhoneRun();
            phone.Serve("media/clip.mp4", PhoneRun.Video);
            phone.Serve("media/pic.jpg", PhoneRun.Picture);
            var output = phone.Run(Multi("clip.mp4", "pic.jpg"));
            Assert.Equal("multi_download_start", PhoneRun.Events(output).First());
            Assert.Contains("multi_download_progress", PhoneRun.Events(output));
            Assert.Equal("multi_download_finish", PhoneRun.Events(output).Last());
            Assert.Contains("alert \"Download\" \"The download is complete.\" [OK]", output);
            Assert.Equal(PhoneRun.Video, File.ReadAllBytes(Path.Combine(phone.Sdcard, "Movies", "clip.mp4")));
            Assert.Equal(PhoneRun.Picture, File.ReadAllBytes(Path.Combine(phone.Sdcard, "Pictures", "pic.jpg")));

            output = phone.Run(Multi("pic.jpg", "missing.mp4"));
            Assert.Contains("alert \"Download\" \"The download failed.(1/2)\" [OK]", output);
        }

        [Fact]
        public void Convertmp4SendsThePickedVideoAsH264WithoutSoundAndNothingWithoutAPick()
        {
            var phone = new PhoneRun();
            phone.Put("DCIM/a.mp4", PhoneRun.Video);
            var output = phone.Run("pick DCIM/a.mp4\n" + Js("{\"action\":\"convertmp4\"}") + "wait 5\n" + Js("{\"action\":\"convertmp4\"}") + "wait 1\n");
            var events = PhoneRun.Events(output).Distinct().ToArray();
            Assert.Equal(new[] { "convert_start", "convert_progress", "convert_transfer_start", "convert_receive_chunk", "convert_finish" }, events);
            var video = Path.Combine(phone.Storage, "converted.mp4");
            File.WriteAllBytes(video, Convert.FromBase64String(string.Concat(Regex.Matches(output, @"'convert_receive_chunk', '([^']*)'").Select(m => m.Groups[1].Value))));
            Assert.Equal("h264", PhoneRun.Probe(video, "stream=codec_name"));
            Assert.Contains("picker cancelled", output);
            Assert.Single(PhoneRun.Lines(output, "eval window.evalFromCSharp('convert_start')"));
        }

        [Fact]
        public void LinkshareV2SharesTheSavedTempFileAndDeletesItAfter()
        {
            var phone = new PhoneRun();
            phone.Serve("media/pic.jpg", PhoneRun.Picture);
            var output = phone.Run(Js("{\"action\":\"linkshare_v2\",\"url\":\"http://files.example/media/pic.jpg\",\"filename\":\"share.jpg\",\"filetype\":\"image\"}") + "wait 1\n");
            var temp = Path.Combine(phone.Files, ".Download", "share.jpg");
            Assert.Contains($"share sheet file {temp} ({PhoneRun.Picture.Length} bytes)", output);
            Assert.False(File.Exists(temp));
        }

        static string VideoShare(int type) =>
            Js($"{{\"action\":\"videoshare\",\"url\":\"http://files.example/media/clip.mp4\",\"filename\":\"v.mp4\",\"shareType\":{type},\"oldFilename\":\"v.mp4\"}}") + "wait 1\n";

        [Fact]
        public void VideoshareSendsTheSavedVideoToEachApp()
        {
            var phone = new PhoneRun();
            phone.Serve("media/clip.mp4", PhoneRun.Video);
            var output = phone.Run(VideoShare(0) + VideoShare(1) + VideoShare(2) + VideoShare(3),
                "--install", "com.facebook.katana,com.instagram.android,com.google.android.youtube");
            var uri = Regex.Match(output, @"content://media/external/video/media/\d+").Value;
            Assert.Contains($"activity Intent {{ act=com.facebook.reels.SHARE_TO_REEL dat={uri} typ=video/mp4", output);
            Assert.Contains($"activity Intent {{ act=com.facebook.stories.ADD_TO_STORY dat={uri} typ=video/mp4", output);
            Assert.Contains($"activity Intent {{ act=com.instagram.share.ADD_TO_STORY dat={uri} typ=video/mp4", output);
            Assert.Matches($@"activity Intent {{ act=android.intent.action.SEND typ=video/mp4 pkg=com.google.android.youtube extras={{android.intent.extra.STREAM={uri}}} }} -> com.google.android.youtube", output);
            Assert.Single(PhoneRun.Lines(output, "web GET http://files.example/media/clip.mp4"));
        }

        [Fact]
        public void VideoshareToAnAppThatIsNotInstalledShowsItsAlert()
        {
            var phone = new PhoneRun();
            phone.Serve("media/clip.mp4", PhoneRun.Video);
            var output = phone.Run(VideoShare(1) + VideoShare(2) + VideoShare(3));
            Assert.Contains("alert \"Error\" \"Facebook is not installed, so the video cannot be shared there.\" [OK]", output);
            Assert.Contains("alert \"Error\" \"Instagram is not installed, so the video cannot be shared there.\" [OK]", output);
            Assert.Contains("alert \"Error\" \"YouTube is not installed, so the video cannot be shared there.\" [OK]", output);
        }

        [Fact]
        public void AtApiLevel28TheBridgeOffersNoneInPlaceOfVideoshare()
        {
            var output = new PhoneRun().Run("", "--api", "28");
            var bridge = PhoneRun.Lines(output, "eval javascript:").Single();
            Assert.Contains("'none':true", bridge);
            Assert.DoesNotContain("videoshare", bridge);
        }

        [Fact]
        public void AppgalleryListsThumbnailsAndSendsMedia()
        {
            var phone = new PhoneRun();
            phone.Put("DCIM/a.mp4", PhoneRun.Video);
            phone.Put("Pictures/b.jpg", PhoneRun.Picture);
            var output = phone.Run(Js("{\"action\":\"appgallery\",\"method\":\"InitGalleryData\"}"));
            var chunk = Regex.Match(output, @"'gallery_data_receive_chunk', (""(?:[^""\\]|\\.)*"")\)").Groups[1].Value;
            dynamic gallery = Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.DeserializeObject<string>(chunk));
            string image = gallery.folders[Path.Combine(phone.Sdcard, "Pictures") + "/"][0], video = gallery.folders[Path.Combine(phone.Sdcard, "DCIM") + "/"][0];
            Assert.Equal(0, (int)gallery.medias[image].type);
            Assert.Equal(1, (int)gallery.medias[video].type);
            Assert.Equal(new[] { "gallery_data_receive_start", "gallery_data_receive_chunk", "gallery_data_receive_end" }, PhoneRun.Events(output));

            output = phone.Run(Js($"{{\"action\":\"appgallery\",\"method\":\"GetThumbnails\",\"data\":[{{\"id\":\"{image}\",\"type\":0}},{{\"id\":\"{video}\",\"type\":1}}]}}") + "wait 1\n"
                + Js($"{{\"action\":\"appgallery\",\"method\":\"GetMediaBinaryData\",\"data\":{{\"id\":\"{image}\",\"type\":0}}}}") + "wait 1\n"
                + Js($"{{\"action\":\"appgallery\",\"method\":\"GetMediaBinaryData\",\"data\":{{\"id\":\"{video}\",\"type\":1}}}}") + "wait 4\n", "--locale", "de-DE");
            Assert.Contains($"'receive_thumbnail', {{ id: \"{image}\", base64: \"data:image/jpeg;base64,/9j/", output);
            Assert.Matches($@"'receive_thumbnail', \{{ id: ""{video}"", base64: ""data:image/jpeg;base64,/9j/[^""]+"", duration: ""(19|20)\d\d"" \}}", output);
            Assert.Matches($@"'media_binary_receive_start', \{{ id: ""{image}"", type: 0, mimeType: ""image/jpeg"", totalSize: \d+(\.\d+)? \}}", output);
            Assert.All(PhoneRun.Lines(output, "eval window.evalFromCSharp('media_binary_convert_progress'"), l => Assert.Matches(@", [\d.E+-]+\)$", l));
            Assert.Contains("'media_binary_receive_chunk', '" + Convert.ToBase64String(PhoneRun.Picture) + "'", output);
            Assert.Equal(new[] { "media_binary_convert_start", "media_binary_convert_progress", "media_binary_receive_start", "media_binary_receive_chunk", "media_binary_receive_end" },
                PhoneRun.Events(output.Substring(output.IndexOf("media_binary_convert_start") - 30)).Distinct());
            Assert.Contains($"'media_binary_receive_start', {{ id: \"{video}\", type: 1, mimeType: \"video/mp4\"", output);
        }

        [Fact]
        public void RefusedPermissionsShowThePermissionAlertAndTellTheGallery()
        {
            var output = new PhoneRun().Run(Js("{\"action\":\"appgallery\",\"method\":\"InitGalleryData\"}"), "--deny-permissions");
            Assert.Contains("alert \"Notice\" \"Please allow access to photos and storage in the settings.\" [OK]", output);
            Assert.Equal(new[] { "gallery_storage_permission_denied" }, PhoneRun.Events(output));
        }

        [Fact]
        public void AtApiLevel28ARefusedStorageRequestStopsTheDownload()
        {
            var output = new PhoneRun().Run(Download("clip.mp4", "video") + "wait 1\n", "--deny-permissions", "--api", "28");
            Assert.Contains("permission request android.permission.READ_EXTERNAL_STORAGE android.permission.WRITE_EXTERNAL_STORAGE -> denied", output);
            Assert.Contains("alert \"Notice\" \"Please allow access to photos and storage in the settings.\" [OK]", output);
            Assert.Empty(PhoneRun.Events(output));
        }
    }
}
