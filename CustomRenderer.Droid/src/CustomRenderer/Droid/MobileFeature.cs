/*
 * Wraps two callback-based platform features in awaitable Tasks: picking a video and compressing
 * one. Each creates a TaskCompletionSource that a callback completes later. Synchronous setup
 * errors are sent as "SendErrorLog" messages.
 */
using Android.Content;
using CustomRenderer;
using CustomRenderer.Droid;
using System;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Android.Database;
using Android.Webkit;
using Android.OS;
using Android.Media;
using Android.Runtime;
using Uri = Android.Net.Uri;
using OtaliaStudios.TranscoderLib.Strategy;
using OtaliaStudios.TranscoderLib.Engine;
using OtaliaStudios.TranscoderLib.Validator;

namespace CustomRenderer.Droid
{
    public class MobileFeature : IMobileFeature
    {
        /// <summary>
        /// The task completes only when IntentHelper calls back with the chosen path; it stays
        /// pending until then.
        /// </summary>
        public Task<String> SelectVideo()
        {
            var task = new TaskCompletionSource<string>();
            try
            {
                IntentHelper.SelectVideo((path) =>
                {
                    task.SetResult(path);
                });
            }
            catch (System.Exception ex)
            {
                // A synchronous error faults the returned task, so awaiting callers see the
                // exception.
                task.SetException(ex);
                if (ex != null)
                {
                    Xamarin.Forms.MessagingCenter.Send<object, string>(new object(), "SendErrorLog", ex.ToString());
                }
            }
            return task.Task;
        }

        /// <summary>
        /// Resolves true only when the listener reports completion with code 0; cancellation,
        /// failure or a setup error give false, and progress goes to progressHandler as it arrives.
        /// </summary>
        public async Task<bool> CompressVideo(string inputPath, string outputPath, Action<double> progressHandler)
        {
            var ctxTask = new TaskCompletionSource<bool>();
            try
            {
                var listner = new TransCoderListner(ctxTask, progressHandler);
                Validator validator = new Validator();
                // Removes the audio track and uses a validator that accepts every track
                // combination.
                OtaliaStudios.TranscoderLib.Transcoder.Into(outputPath)
                    .SetAudioTrackStrategy(new RemoveTrackStrategy())
                    .SetValidator(validator)
                    .AddDataSource(inputPath)
                    .SetListener(listner)
                    .Transcode();
            }
            catch (System.Exception ex)
            {
                // A setup error resolves to false instead of throwing to the caller.
                ctxTask.SetResult(false);
                if (ex != null)
                {
                    Xamarin.Forms.MessagingCenter.Send<object, string>(new object(), "SendErrorLog", ex.ToString());
                }
            }
            return await ctxTask.Task;
        }
    }
}
