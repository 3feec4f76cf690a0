/*
 * Adapts transcoder listener callbacks to the TaskCompletionSource and progress action that
 * CompressVideo awaits. Cancel, completion and failure each set the task's result, and progress
 * goes straight to the handler.
 */
using System;
using Android.Media;
using System.Threading.Tasks;
using TranscoderLib = OtaliaStudios.TranscoderLib;
using Xamarin.Essentials;
using Android.OS;
using Android.Content;
using Java.Lang;
using Java.IO;
using Java.Util;

public class TransCoderListner : Java.Lang.Object, TranscoderLib.ITranscoderListener
{
    /// <summary>
    /// SetResult throws if the task is already complete, so only one terminal callback may run per
    /// listener.
    /// </summary>
    private readonly TaskCompletionSource<bool> TaskCtx;
    private readonly Action<double> ProgressHandler;

    public TransCoderListner(TaskCompletionSource<bool> task, Action<double> progressHandler)
    {
        TaskCtx = task;
        ProgressHandler = progressHandler;
    }

    void TranscoderLib.ITranscoderListener.OnTranscodeCanceled()
    {
        TaskCtx.SetResult(false);
    }

    void TranscoderLib.ITranscoderListener.OnTranscodeCompleted(int successCode)
    {
        // Code 0 means success; any other code resolves false.
        TaskCtx.SetResult(successCode == 0);
    }

    void TranscoderLib.ITranscoderListener.OnTranscodeFailed(Java.Lang.Throwable exception)
    {
        TaskCtx.SetResult(false);
        if (exception != null)
        {
            Xamarin.Forms.MessagingCenter.Send<object, string>(new object(), "SendErrorLog", exception.ToString());
        }
    }

    void TranscoderLib.ITranscoderListener.OnTranscodeProgress(double progress)
    {
        // Forwarded as is; the handler must not be null.
        ProgressHandler(progress);
    }
}
