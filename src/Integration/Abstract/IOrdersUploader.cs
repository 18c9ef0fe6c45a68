using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.Integration.Abstract
{
    /// <summary>
    /// Sends the host's orders to the design service.
    /// </summary>
    public interface IOrdersUploader
    {
        /// <summary>
        /// Send each order; a refused or failed order gets its row and the others go on
        /// </summary>
        Task<List<SentOrdersInfo>> SendOrders(string locationId, IEnumerable<string> orderIds, CancellationToken token);
    }
}
