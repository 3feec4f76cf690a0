/*
 * Keeps a comma-split list of URL fragments fetched from a server and matches URLs against it by
 * substring.
 */
using System;
using Xamarin.Forms;

namespace CustomRenderer
{
	public class ExternalURLInterface
	{
		#region Properties
		private static string[] list;
        #endregion

        #region Method
		// Initialize ExternalURL
		public static void Init(string url)
        {
			Request.Init();
			// The fetch is asynchronous, so IsExternalURL returns false until the response
			// arrives, and a null response leaves the list unchanged.
			Request.ExecuteGet(url, delegate (string response)
			{
				if(response != null)
                {
					list = response.Split(",");
				}
			});
		}

		// Check if the url is in the ExternalURL list
		public static bool IsExternalURL(string URL)
        {
			if(list == null || URL == null) { return false; }
			for(int i = 0; i < list.Length; i++)
            {
				if (URL.Contains(list[i])) { return true; }
            }
			return false;
		}
        #endregion
    }
}
