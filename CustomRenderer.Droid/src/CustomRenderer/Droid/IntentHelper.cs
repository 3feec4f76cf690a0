/*
 * Launches the system video picker from the current activity and, once MainActivity hands the
 * activity result back, turns the returned content address into a file path for the waiting
 * callback. Between the two calls the callback sits in a static field, so only the latest
 * SelectVideo's callback is kept.
 */
using System;
using Android.App;
using Android.Content;
using Android.Provider;

namespace CustomRenderer.Droid
{
    /// <summary>
    /// Starts the system's pickers and hands their answers on.
    /// </summary>
    public static class IntentHelper
    {
        const int SelectVideoRequest = 1001;

        static Action<string> onVideoSelected;

        /// <summary>
        /// The picked video's file path reaches the callback; a cancelled picker calls nothing.
        /// </summary>
        public static void SelectVideo(Action<string> callback)
        {
            onVideoSelected = callback;
            var intent = new Intent(Intent.ActionPick, MediaStore.Video.Media.ExternalContentUri);
            Xamarin.Essentials.Platform.CurrentActivity.StartActivityForResult(intent, SelectVideoRequest);
        }

        public static void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != SelectVideoRequest)
            {
                return;
            }
            // The callback is taken and cleared before the result is checked, so a cancelled or
            // empty pick also drops it and no later result can reach an old caller.
            var callback = onVideoSelected;
            onVideoSelected = null;
            if (resultCode != Result.Ok || data?.Data == null)
            {
                return;
            }
            var cursor = MainActivity.Context.ContentResolver.Query(data.Data, new[] { MediaStore.MediaColumns.Data }, null, null, null);
            if (cursor.MoveToFirst())
            {
                callback?.Invoke(cursor.GetString(cursor.GetColumnIndex(MediaStore.MediaColumns.Data)));
            }
            cursor.Close();
        }
    }
}
