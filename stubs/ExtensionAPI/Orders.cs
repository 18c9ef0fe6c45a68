// Stand-in for the host SDK's order contracts (LanlaZa.DentalManager.ExtensionAPI.Orders); not the real SDK.
using System;
using LanlaZa.DentalManager.ExtensionAPI.Enums;

namespace LanlaZa.DentalManager.ExtensionAPI.Orders
{
    public interface IDentalOrder
    {
        string GetName();
        /// <summary>Copies the order's files into the folder (the host's export) and returns their paths.</summary>
        string[] ExportFiles(string targetFolder);
        OrderStatus GetStatus();
        void SetCustomStatus(Guid customStatusId);
        /// <summary>Throws when the order is locked already.</summary>
        void Lock();
        /// <summary>Unlocks the order and leaves it in the given status.</summary>
        void Unlock(OrderStatus status);
    }

    public interface IDentalOrderUpdater
    {
        void UpdateOrderFiles(IDentalOrder order, string[] files, UpdateOrderOperationKind kind);
    }

    public interface ICustomOrderStatus
    {
        Guid StatusId { get; }
        string Description { get; }
    }

    public interface IOrderSearch
    {
        string Name { get; set; }
        IOrderSearchCondition AddSearchCondition();
    }

    public interface IOrderSearchCondition
    {
        SearchColumn ColumnID { get; set; }
        SearchMode SearchMode { get; set; }
        SearchType SearchType { get; set; }
        string Text { get; set; }
        bool Inverse { get; set; }
    }
}
