using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.Integration.Models;

namespace LanlaZa.DesignServiceApplication.HttpServices.Abstract
{
    /// <summary>
    /// Reads orders from the design service.
    /// </summary>
    public interface IOrdersQuery
    {
        /// <summary>
        /// The orders ready for download, with their links
        /// </summary>
        Task<DownloadLinkResult[]> GetLinksForOrders(string locationId, CancellationToken token = default);

        /// <summary>
        /// The download link of one order
        /// </summary>
        Task<DownloadLinkResult> GetDownloadInfo(string locationId, string orderId, CancellationToken token = default);

        /// <summary>
        /// One order's status
        /// </summary>
        Task<DownloadLinkResult> GetOrder(string locationId, string orderId, CancellationToken token = default);
    }
}
