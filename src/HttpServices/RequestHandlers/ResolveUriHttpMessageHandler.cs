using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.HttpServices.RequestHandlers
{
    /// <summary>
    /// Sends each request to the server of the registry value ServerUrl when it is set: scheme, host
    /// and port become that server's, path and query stay.
    /// </summary>
    internal class ResolveUriHttpMessageHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var serverUrl = InternalProperties.GetInstance().ServerUrl;
            if (!string.IsNullOrEmpty(serverUrl) && request.RequestUri != null)
            {
                var server = new Uri(serverUrl);
                request.RequestUri = new UriBuilder(request.RequestUri)
                {
                    Scheme = server.Scheme,
                    Host = server.Host,
                    Port = server.Port
                }.Uri;
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
