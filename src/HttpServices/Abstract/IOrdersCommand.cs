using System.Threading;
using System.Threading.Tasks;

namespace LanlaZa.DesignServiceApplication.HttpServices.Abstract
{
    /// <summary>
    /// Changes orders on the design service.
    /// </summary>
    public interface IOrdersCommand
    {
        /// <summary>
        /// Create an order from the archive stored under the storage key
        /// </summary>
        Task CreateOrder(string locationId, string storageKey, CancellationToken token = default);

        /// <summary>
        /// Tell the service that the order's design was imported
        /// </summary>
        Task CompleteOrder(string locationId, string orderId, CancellationToken token = default);
    }
}
