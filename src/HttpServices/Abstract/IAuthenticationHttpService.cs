using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Models;

namespace LanlaZa.DesignServiceApplication.HttpServices.Abstract
{
    /// <summary>
    /// Holds the user's credentials and the token and location id they give.
    /// </summary>
    public interface IAuthenticationHttpService
    {
        AuthenticationCredentials Credentials { get; }

        /// <summary>
        /// Take the credentials from the settings and the results stored by an earlier sign-in (null when none)
        /// </summary>
        void SetCredentialsAndAuthResultsFromStorage(AuthenticationCredentials credentials, AuthenticationResults authResults);

        /// <summary>
        /// Get a new token and location id, and store them
        /// </summary>
        Task<AuthenticationResults> Authenticate(CancellationToken cancellationToken = default);

        /// <summary>
        /// The results held, authenticating first when there are none
        /// </summary>
        Task<AuthenticationResults> GetAuthResults(CancellationToken cancellationToken = default);
    }
}
