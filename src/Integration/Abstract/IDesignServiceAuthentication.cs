using System.Threading;
using System.Threading.Tasks;

namespace LanlaZa.DesignServiceApplication.Integration.Abstract
{
    /// <summary>
    /// Signing in and out of the design service with the credentials of the settings page.
    /// </summary>
    public interface IDesignServiceAuthentication
    {
        /// <summary>
        /// Sign in and store the token, location id and credentials hash
        /// </summary>
        /// <returns>The message to show the user</returns>
        Task<string> SignIn(CancellationToken token = default);

        /// <summary>
        /// Clear what signing in stored
        /// </summary>
        /// <returns>The message to show the user</returns>
        string SignOut();

        /// <summary>
        /// The lab's location id: the stored one, else the one of a new sign-in
        /// </summary>
        Task<string> GetLocationId(CancellationToken token = default);
    }
}
