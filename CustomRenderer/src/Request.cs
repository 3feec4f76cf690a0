/*
 * Issues asynchronous HTTP requests with HttpWebRequest and hands the whole response body, or
 * null, to a callback; Init adds a certificate check to the global ServicePointManager hook.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using CustomRenderer;
using Xamarin.Forms;

namespace CustomRenderer
{
    public class Request
    {
        #region Method

        // Get web request
        private static void Execute(string url, string method,
        Action<string> callback)
        {
            var request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = method;
            // 30000 ms, that is 30 seconds.
            request.Timeout = 30000;

            // The request is passed as the async state so the callback can recover it and end the
            // call.
            request.BeginGetResponse(new AsyncCallback(asyncResult =>
            {
                var req = (HttpWebRequest)asyncResult.AsyncState;
                string result = null;

                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)req.EndGetResponse(asyncResult))
                    {
                        using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                        {
                            result = stream.ReadToEnd();
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Reached after success or any caught exception, with result left null in the
                // failure case.
                callback(result);
            }), request);
        }

        public static void Init()
        {
            // Adds the handler to a process-wide delegate list, and each call adds it again.
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
        }

        public static void ExecuteGet(string url, Action<string> callback)
        {
            Execute(url, "GET", callback);
        }

        public static bool ValidateServerCertificate(
          object sender,
          System.Security.Cryptography.X509Certificates.X509Certificate certificate,
          System.Security.Cryptography.X509Certificates.X509Chain chain,
          System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the platform reported no policy errors.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        #endregion
    }
}
