/*
 * Sits in the HTTP pipeline and stamps each outgoing request with the token and location id from
 * the authentication service before passing it on. A 401 reply triggers a fresh authentication and
 * exactly one resend. The second reply is returned whatever its status.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.HttpServices.Models;

namespace LanlaZa.DesignServiceApplication.HttpServices.RequestHandlers
{
    /// <summary>
    /// Adds the access token and location id to each request; when the service answers 401 it
    /// authenticates once more and sends the request again.
    /// </summary>
    internal class AuthenticationHttpMessageHandler : DelegatingHandler
    {
        private readonly IAuthenticationHttpService _authService;

        public AuthenticationHttpMessageHandler(IAuthenticationHttpService authService, HttpMessageHandler innerHandler) : base(innerHandler)
        {
            _authService = authService;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // GetAuthResults is asked first so that a request normally reuses the current sign-in
            // instead of authenticating again.
            SetHeaders(request, await _authService.GetAuthResults(cancellationToken).ConfigureAwait(false));
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (response.StatusCode != HttpStatusCode.Unauthorized)
                return response;

            // The rejected response is disposed before the retry because it is dropped and never
            // reaches the caller.
            response.Dispose();
            SetHeaders(request, await _authService.Authenticate(cancellationToken).ConfigureAwait(false));
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Removing before adding keeps one value per header. A retried request therefore carries
        /// only the new token, not the old and new ones together.
        /// </summary>
        private static void SetHeaders(HttpRequestMessage request, AuthenticationResults authResults)
        {
            request.Headers.Remove(Consts.DsHeaderKeyToken);
            request.Headers.Remove(Consts.DsHeaderKeyLocationId);
            request.Headers.Add(Consts.DsHeaderKeyToken, authResults.Token);
            request.Headers.Add(Consts.DsHeaderKeyLocationId, authResults.LocationId);
        }
    }
}
