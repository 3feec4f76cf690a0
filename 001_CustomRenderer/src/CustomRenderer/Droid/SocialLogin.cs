using Xamarin.Forms;
using DravaVio;
using CustomRenderer;
using CustomRenderer.Droid;

[assembly: Dependency(typeof(SocialLogin))]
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
