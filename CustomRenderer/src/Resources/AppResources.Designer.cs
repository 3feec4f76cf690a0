using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace CustomRenderer.Resources
{
    [GeneratedCode("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [DebuggerNonUserCode]
    internal class AppResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("CustomRenderer.Resources.AppResources", typeof(AppResources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string AlertOKBtn => ResourceManager.GetString("AlertOKBtn", resourceCulture);

        internal static string AlertTitle => ResourceManager.GetString("AlertTitle", resourceCulture);

        internal static string CompressErrorBody => ResourceManager.GetString("CompressErrorBody", resourceCulture);

        internal static string DownloadAlertTitle => ResourceManager.GetString("DownloadAlertTitle", resourceCulture);

        internal static string DownloadFailedBody => ResourceManager.GetString("DownloadFailedBody", resourceCulture);

        internal static string DownloadSuccessBody => ResourceManager.GetString("DownloadSuccessBody", resourceCulture);

        internal static string ErrorAlertTitle => ResourceManager.GetString("ErrorAlertTitle", resourceCulture);

        internal static string ErrorBody => ResourceManager.GetString("ErrorBody", resourceCulture);

        internal static string ErrorFacebookShare => ResourceManager.GetString("ErrorFacebookShare", resourceCulture);

        internal static string ErrorInstagramShare => ResourceManager.GetString("ErrorInstagramShare", resourceCulture);

        internal static string ErrorYoutubeShare => ResourceManager.GetString("ErrorYoutubeShare", resourceCulture);

        internal static string NetworkErrorBody => ResourceManager.GetString("NetworkErrorBody", resourceCulture);

        internal static string NetworkErrorTitle => ResourceManager.GetString("NetworkErrorTitle", resourceCulture);

        internal static string NotSupportedFunctionBody => ResourceManager.GetString("NotSupportedFunctionBody", resourceCulture);

        internal static string PermissionBody => ResourceManager.GetString("PermissionBody", resourceCulture);
    }
}
