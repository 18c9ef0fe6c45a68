using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Models;

namespace LanlaZa.DesignServiceApplication.HttpServices.Abstract
{
    /// <summary>
    /// Connects the user's credentials and gets the lab's location id.
    /// </summary>
    public interface ILocationHttpService
    {
        Task<string> GetLocation(AuthenticationCredentials credentials, string token, CancellationToken cancellationToken = default);
    }
}
