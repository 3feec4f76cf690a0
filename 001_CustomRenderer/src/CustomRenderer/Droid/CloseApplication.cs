using Android.OS;
using Xamarin.Forms;
using DravaVio;
using CustomRenderer;
using CustomRenderer.Droid;

[assembly: Dependency(typeof(CloseApplication))]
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
