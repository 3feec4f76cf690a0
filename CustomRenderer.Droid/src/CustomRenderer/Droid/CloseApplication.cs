/*
 * Ends the app for shared code by killing the current process outright, without the normal
 * activity shutdown.
 */
using Android.OS;
using Xamarin.Forms;
using CustomRenderer;
using CustomRenderer.Droid;

[assembly: Dependency(typeof(CustomRenderer.Droid.CloseApplication))]
namespace CustomRenderer.Droid
{
    public class CloseApplication : ICloseApplication
    {
        public void ExitApp()
        {
            Process.KillProcess(Process.MyPid());
        }
    }
}
