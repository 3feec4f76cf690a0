/*
 * Starts a social login by calling the platform login service's single method.
 */
using Xamarin.Forms;

namespace CustomRenderer
{
    public class SocialLogin
    {
        ISocialLogin socialLogin = DependencyService.Get<ISocialLogin>();

        public void LineLogin()
        {
           socialLogin.LineLogin();
        }
    }
}
