using Xamarin.Forms;

namespace CustomRenderer
{
    /// <summary>
    /// The first page: it takes the user on to the site's page, once.
    /// </summary>
    public class Login : ContentPage
    {
        bool shown;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (shown)
            {
                return;
            }
            shown = true;
            await Navigation.PushAsync(new HybridWebViewPage());
        }
    }
}
