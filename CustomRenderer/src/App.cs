/*
 * Sets up the app on startup: Android resizes the window when the soft keyboard opens, two string
 * settings go into the shared Properties dictionary, and the first screen is a Login page inside a
 * NavigationPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;

namespace CustomRenderer
{
    public class App : Application
    {
        public App()
        {
            //这个用于键盘弹起时页面自动上移，不会放到控件下面
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, WindowSoftInputModeAdjust.Resize);

            Application.Current.Properties["AppVersion"] = "1.0";
            Application.Current.Properties["JxcURL"] = "http://www.shop.example";

            // Wrapping Login in a NavigationPage gives later screens a navigation stack to push
            // onto.
            MainPage = new NavigationPage(new Login());
        }

        /// <summary>
        /// The lifecycle overrides are empty.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
