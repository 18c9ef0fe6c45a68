/*
 * Wraps the authentication service for the settings page: signing in, signing out and reading the
 * location id. Sign-in does not throw for the failures it catches. Each outcome becomes the
 * message to show the user, while the detail goes to the log.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.Integration
{
    /// <inheritdoc />
    internal class DesignServiceAuthentication : IDesignServiceAuthentication
    {
        private readonly IAuthenticationHttpService _authService;

        public DesignServiceAuthentication(IAuthenticationHttpService authService)
        {
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
        }

        public async Task<string> SignIn(CancellationToken token = default)
        {
            var credentials = _authService.Credentials;
            // Both fields must be filled. An empty user name or password returns the prompt
            // without contacting the service.
            if (string.IsNullOrEmpty(credentials?.UserName) || string.IsNullOrEmpty(credentials.Password))
                return ResourceStrings.SomeFieldsAreEmptyMessage;

            try
            {
                await _authService.Authenticate(token).ConfigureAwait(false);
                Logger.Log.Info("Signed in");
                return ResourceStrings.LoginDone;
            }
            catch (SendingException e)
            {
                Logger.Log.Error($"Sign in failed: code {e.ExceptionCode}, {e.Message}");
                // 401 means wrong credentials and 503 means the service is down; any other code
                // shows the exception's own message.
                return e.ExceptionCode switch
                {
                    (int)HttpStatusCode.Unauthorized => ResourceStrings.IncorrectCredentialsMessage,
                    (int)HttpStatusCode.ServiceUnavailable => ResourceStrings.ServiceIsCurrentlyUnavailable,
                    _ => e.Message
                };
            }
            catch (OperationCanceledException)
            {
                // An HTTP timeout surfaces as a canceled operation, which is why this branch
                // reports a timeout.
                Logger.Log.Error("Sign in timed out");
                return ResourceStrings.ServerTimeoutError;
            }
            catch (Exception e)
            {
                // The sender turns a failed connection into a plain exception.
                Logger.Log.Error("Sign in failed", e);
                return ResourceStrings.ServiceIsCurrentlyUnavailable;
            }
        }

        public string SignOut()
        {
            // Passing nulls clears the stored token, location id and credentials hash, so the next
            // GetAuthResults finds no stored sign-in.
            Utilities.SaveAuthResults(null, null);
            Logger.Log.Info("Signed out");
            return ResourceStrings.LogoutDone;
        }

        /// <summary>
        /// Only the location id part of the authentication results is returned; the token is
        /// dropped.
        /// </summary>
        public async Task<string> GetLocationId(CancellationToken token = default) =>
            (await _authService.GetAuthResults(token).ConfigureAwait(false)).LocationId;
    }
}
