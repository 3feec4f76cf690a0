/*
 * Lets the user pick a video, compresses it on the device and streams the result into a web page
 * as base64 chunks. ChooseVideoAndCompress runs the whole flow: a permission check, a size limit,
 * compression through IMobileFeature into a new path from IFileHelper, and then a chunked
 * transfer. After the permission check, each stage reports to the page through
 * window.evalFromCSharp: convert_start, convert_progress, convert_transfer_start,
 * convert_receive_chunk and convert_finish, or else convert_exceed_size or convert_error. Caught
 * exceptions are also sent as text on the SendErrorLog message.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CustomRenderer.Resources;
using CustomRenderer;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CustomRenderer
{
    public class VideoCompressor
    {
        /// <summary>
        /// Used both to run JavaScript through Eval and to show native alerts.
        /// </summary>
        readonly HybridWebViewPage page;
        readonly IMobileFeature mobileFeature = DependencyService.Get<IMobileFeature>();
        readonly IFileHelper fileHelper = DependencyService.Get<IFileHelper>();

        public VideoCompressor(HybridWebViewPage page)
        {
            this.page = page;
        }

        /// <summary>
        /// Shows the permission alert on this page when access is not granted.
        /// </summary>
        async Task<bool> CheckStoragePermission()
        {
            return await PermissionManager.CheckPhotoStoragePermission(delegate { page.DisplayAlert(
            AppResources.AlertTitle, AppResources.PermissionBody, AppResources.AlertOKBtn); });
        }

        public async void ChooseVideoAndCompress()
        {
            // permission check
            bool permitted = await CheckStoragePermission();
            // A denial sends nothing to the page; the only feedback is the alert from
            // CheckStoragePermission.
            if (!permitted) return;

            try
            {
                string inputPath = await mobileFeature.SelectVideo();
                // Opened only to read the length and then closed; a null or missing path throws
                // into the outer catch.
                FileStream fs = new FileStream(inputPath, FileMode.Open, FileAccess.Read);
                var fileSize = fs.Length;
                fs.Close();
                // The limit is 419,430,400 bytes, and a file of exactly that size still proceeds.
                if (fileSize > /* 400mb */ 400 * 1024 * 1024)
                {
                    page.Eval("window.evalFromCSharp('convert_exceed_size')");
                    return;
                }

                string outputPath = fileHelper.CreateNewVideoPath();
                page.Eval("window.evalFromCSharp('convert_start')");
                // The transfer runs only if compression reports success and the output file
                // exists; otherwise control falls to the convert_error path below.
                if (await mobileFeature.CompressVideo(inputPath, outputPath, (progress) =>
                {
                    // Invariant formatting keeps the decimal point as '.' in every culture, so the
                    // JavaScript argument stays a valid number (0.5, not 0,5).
                    page.Eval(FormattableString.Invariant($"window.evalFromCSharp('convert_progress', {progress})"));
                }) && File.Exists(outputPath))
                {
                    try
                    {
                        using FileStream outputFs = new FileStream(outputPath, FileMode.Open);

                        // Base64 turns every 3 bytes into 4 characters, so 3,000,000 bytes gives
                        // about 4,000,000; the real total is 4·ceil(n/3), a few characters more
                        // when n is not a multiple of 3.
                        double strEstimate = outputFs.Length * 4.0 / 3.0;

                        page.Eval(FormattableString.Invariant($"window.evalFromCSharp('convert_transfer_start', {strEstimate})"));

                        // 393,216 bytes is a multiple of 3, so each full chunk encodes without '='
                        // padding and the page can join the chunks end to end.
                        int chunkSize = 3 * 1024 * 128; // multiple of 3 (for base64), (384KB)
                        byte[] buffer = new byte[chunkSize];

                        int numRead = 0;
                        while ((numRead = await outputFs.ReadAsync(buffer, 0, chunkSize)) > 0)
                        {
                            // A shorter read, such as the file's tail, is copied to an array of
                            // exact size so that stale bytes from the previous read are not
                            // encoded.
                            if (numRead == chunkSize)
                            {
                                page.Eval("window.evalFromCSharp('convert_receive_chunk', '" + Convert.ToBase64String(buffer) + "')");
                            }
                            else
                            {
                                var lastBuffer = new byte[numRead];
                                Array.Copy(buffer, lastBuffer, numRead);
                                page.Eval("window.evalFromCSharp('convert_receive_chunk', '" + Convert.ToBase64String(lastBuffer) + "')");
                            }
                        }

                        page.Eval("window.evalFromCSharp('convert_finish')");

                        // The output file is deleted only after a complete transfer; on an
                        // exception it stays on disk, closed.
                        outputFs.Close();
                        File.Delete(outputPath);
                    }
                    catch (Exception ex)
                    {
                        // Transfer errors use the compression-error text, while the outer catch
                        // uses the generic ErrorBody.
                        page.Eval("window.evalFromCSharp('convert_error')");
                        if (ex != null) MessagingCenter.Send(new object(), "SendErrorLog", ex.ToString());
                        page.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.CompressErrorBody, AppResources.AlertOKBtn);
                    }

                    // Returning here stops a transfer failure from also reaching the convert_error
                    // and alert below.
                    return;
                }

                // Reached when CompressVideo returns false or the output file is missing.
                page.Eval("window.evalFromCSharp('convert_error')");
                page.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.CompressErrorBody, AppResources.AlertOKBtn);
            }
            catch (Exception ex)
            {
                // Catches failures in video selection, the size check, path creation or
                // compression.
                page.Eval("window.evalFromCSharp('convert_error')");
                if (ex != null) MessagingCenter.Send(new object(), "SendErrorLog", ex.ToString());
                page.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ErrorBody, AppResources.AlertOKBtn);
            }
        }
    }
}
