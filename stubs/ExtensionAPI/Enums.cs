// Stand-in for the host SDK's enums (LanlaZa.DentalManager.ExtensionAPI.Enums); not the real SDK.
namespace LanlaZa.DentalManager.ExtensionAPI.Enums
{
    public enum OrderStatus { Created, Scanned, ScannedUnprepared, Designed, Closed, Undefined }

    public enum SearchColumn { OrderStatus, OrderStatusDescription }

    public enum SearchMode { Begins }

    public enum SearchType { String }

    public enum SettingsFieldType { Text, Password }

    public enum UpdateOrderOperationKind { Import }
}
