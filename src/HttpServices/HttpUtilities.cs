/*
 * Builds an HttpClientHandler that uses the proxy from Utilities.GetProxySettings when those
 * settings report a valid server. Credentials are attached only when they also report themselves
 * valid; otherwise a plain handler with default settings is returned.
 */
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using LanlaZa.DesignServiceApplication.HttpServices.Models;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.HttpServices
{
    internal static class HttpUtilities
    {
        public static HttpClientHandler CreateProxyClientHandler(DelegatingHandler innerHandler = null)
        {
            var clientHandler = new HttpClientHandler();
            ProxySettings proxySettings = Utilities.GetProxySettings();

            if (proxySettings != null && proxySettings.IsValidServer())
            {
                clientHandler.UseProxy = true;
                clientHandler.Proxy = new WebProxy(proxySettings.Url);

                if (proxySettings.AreValidCredentials())
                {
                    var cred = new NetworkCredential()
                    {
                        UserName = proxySettings.UserName,
                        Password = proxySettings.Password
                    };
                    // Credentials are set on the WebProxy created just above, so they apply only
                    // to that proxy.
                    clientHandler.Proxy.Credentials = cred;
                }
            }
            return clientHandler;
        }
    }
}
