using System;
using LanlaZa.DentalManager.ExtensionAPI.Orders;

namespace LanlaZa.DesignServiceApplication.Orders
{
    /// <summary>
    /// A design-service status registered with the host as a custom order status.
    /// </summary>
    public class DesignServiceOrderCustomStatus : ICustomOrderStatus
    {
        public DesignServiceOrderCustomStatus(Guid statusId, string description)
        {
            StatusId = statusId;
            Description = description;
        }

        public Guid StatusId { get; }

        public string Description { get; }
    }
}
