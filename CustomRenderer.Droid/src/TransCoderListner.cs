using System;
using Android.Media;
using Engine = OtaliaStudios.TranscoderLib.Engine;
using Strategy = OtaliaStudios.TranscoderLib.Strategy;
using System.Threading.Tasks;
using Code = OtaliaStudios.TranscoderLib;
using Xamarin.Essentials;
using Android.OS;
using Android.Content;
using Java.Lang;
using Java.IO;
using Java.Util;

/// <summary>
/// Bridges transcoder callbacks to a task. Each end callback completes the task once, and progress
/// values are forwarded unchanged.
/// </summary>
public class TransCoderListner : Java.Lang.Object, Code.ITranscoderListener
{
    bool disposedValue = false;
    private readonly TaskCompletionSource<bool> TaskCtx;
    private readonly Action<double> ProgressHandler;

    public TransCoderListner(TaskCompletionSource<bool> task, Action<double> progressHandler)
    {
        TaskCtx = task;
        ProgressHandler = progressHandler;
    }

    void Code.ITranscoderListener.OnTranscodeCanceled()
    {
        TaskCtx.SetResult(false);
    }

    void Code.ITranscoderListener.OnTranscodeCompleted(int successCode)
    {
        // Only a success code of 0 counts as success; any other code completes the task with
        // false.
        TaskCtx.SetResult(successCode == 0);
    }

    void Code.ITranscoderListener.OnTranscodeFailed(Java.Lang.Throwable exception)
    {
        // The task is completed before logging, so awaiting code resumes even when the exception
        // is null.
        TaskCtx.SetResult(false);
        if (exception != null)
        {
            Xamarin.Forms.MessagingCenter.Send<object, string>(new object(), "SendErrorLog", exception.ToString());
        }
    }

    void Code.ITranscoderListener.OnTranscodeProgress(double progress)
    {
        ProgressHandler(progress);
    }
}
