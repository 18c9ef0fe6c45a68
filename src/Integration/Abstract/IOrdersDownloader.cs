using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.Forms.ViewModels;

namespace LanlaZa.DesignServiceApplication.Integration.Abstract
{
    /// <summary>
    /// Lists the design service's orders and brings their designs into the host's orders.
    /// </summary>
    public interface IOrdersDownloader
    {
        /// <summary>
        /// The orders ready for download that exist in the host
        /// </summary>
        Task<DownloadOrderRowViewModel[]> LoadOrders(string locationId, CancellationToken token);

        /// <summary>
        /// One order as the design service knows it
        /// </summary>
        Task<DownloadOrderRowViewModel> LoadOrder(string locationId, string orderId, CancellationToken token);

        /// <summary>
        /// Download, import and complete the orders
        /// </summary>
        /// <returns>The orders imported</returns>
        Task<DownloadOrderRowViewModel[]> DownloadOrders(string locationId, DownloadOrderRowViewModel[] orders, CancellationToken token);
    }
}
