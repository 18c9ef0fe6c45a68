/*
 * Signs the user in and caches the result. Authenticate first gets a token, then the location id
 * for the held credentials and that token, then keeps both and saves them through Utilities.
 * GetAuthResults returns the cached results, or runs Authenticate once behind a one-slot
 * semaphore. Credentials are whatever SetCredentialsAndAuthResultsFromStorage last set, and are
 * null before it is called.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.HttpServices.Models;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.HttpServices
{
    /// <inheritdoc />
    internal class AuthenticationHttpService : IAuthenticationHttpService
    {
        private readonly ITokenHttpService _tokenService;
        private readonly ILocationHttpService _locationService;
        /// <summary>
        /// An initial count of 1 lets only one caller at a time authenticate.
        /// </summary>
        private readonly SemaphoreSlim _authenticating = new SemaphoreSlim(1);
        private AuthenticationResults _authResults;

        public AuthenticationHttpService(ITokenHttpService tokenService, ILocationHttpService locationService)
        {
            _tokenService = tokenService ?? throw new ArgumentNullException(nameof(tokenService));
            _locationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
        }

        public AuthenticationCredentials Credentials { get; private set; }

        public void SetCredentialsAndAuthResultsFromStorage(AuthenticationCredentials credentials, AuthenticationResults authResults)
        {
            Credentials = credentials;
            // A null result here makes the next GetAuthResults sign in again.
            _authResults = authResults;
        }

        public async Task<AuthenticationResults> Authenticate(CancellationToken cancellationToken = default)
        {
            // The location call needs the token, so the two calls run in order.
            var token = await _tokenService.GetToken(cancellationToken).ConfigureAwait(false);
            var location = await _locationService.GetLocation(Credentials, token, cancellationToken).ConfigureAwait(false);
            _authResults = new AuthenticationResults(token, location);
            // Saved together with the credentials that produced them.
            Utilities.SaveAuthResults(Credentials, _authResults);
            return _authResults;
        }

        /// <remarks>Requests that start together wait for one authentication and share its results.</remarks>
        public async Task<AuthenticationResults> GetAuthResults(CancellationToken cancellationToken = default)
        {
            // Fast path without taking the semaphore once results exist.
            if (_authResults != null) return _authResults;
            await _authenticating.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Checked again inside the semaphore. For example, two calls with nothing cached
                // both pass the first check; the first authenticates, and the second then finds
                // the results set and returns them.
                return _authResults ?? await Authenticate(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Released in finally so a failed or cancelled sign-in lets the next caller try.
                _authenticating.Release();
            }
        }
    }
}
