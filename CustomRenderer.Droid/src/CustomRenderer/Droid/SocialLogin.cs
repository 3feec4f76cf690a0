/*
 * Asks shared code to open the login page by sending a "navigate" message with a fixed address.
 * The handler keeps no state.
 */
using Xamarin.Forms;
using CustomRenderer;
using CustomRenderer.Droid;

[assembly: Dependency(typeof(CustomRenderer.Droid.SocialLogin))]
namespace CustomRenderer.Droid
{
    public class SocialLogin : ISocialLogin
    {
        public SocialLogin(){}

        public void LineLogin()
        {
            MessagingCenter.Send<object, string>(this, "navigate", "https://dravavio.com/api/auth/line");
        }      
    }
}
