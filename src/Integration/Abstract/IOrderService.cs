/*
 * Gives the plug-in the host's order access it needs: finding an order by id, reading the current
 * selection, setting a design-service status and importing a zip archive.
 */
using LanlaZa.DentalManager.ExtensionAPI.Orders;
using LanlaZa.DesignServiceApplication.Integration.Models;

namespace LanlaZa.DesignServiceApplication.Integration.Abstract
{
    /// <summary>
    /// The host's orders, as the plug-in uses them.
    /// </summary>
    public interface IOrderService
    {
        IDentalOrder GetOrder(string orderId);
        string[] GetSelectedOrders();
        /// <summary>
        /// The result is Success, OrderDoesntExist or ImportError, so callers can react to each
        /// case.
        /// </summary>
        OrderOperationResult SetStatus(string orderId, DesignServiceStatus status);
        OrderOperationResult ImportOrder(string orderId, string zipArchivePath);
    }
}
