using System.Threading;
using System.Threading.Tasks;

namespace LanlaZa.DesignServiceApplication.HttpServices.Abstract
{
    /// <summary>
    /// Gets an access token for the plug-in's client credentials.
    /// </summary>
    public interface ITokenHttpService
    {
        Task<string> GetToken(CancellationToken cancellationToken = default);
    }
}
