/*
 * Asks the platform ICloseApplication service to exit, and does nothing if none is registered.
 */
using Xamarin.Forms;
using CustomRenderer;

namespace CustomRenderer
{
    public class CloseApplication
    {
        public static void CloseApp()
        {
            var close = DependencyService.Get<ICloseApplication>();
            close?.ExitApp();
        }
    }
}
