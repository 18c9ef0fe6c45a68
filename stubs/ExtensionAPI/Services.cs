// Stand-in for the host SDK's services (LanlaZa.DentalManager.ExtensionAPI.Services); not the real SDK.
// The host hands each one out by the GUID of its interface.
using System.Runtime.InteropServices;
using LanlaZa.DentalManager.ExtensionAPI.Actions;
using LanlaZa.DentalManager.ExtensionAPI.Orders;

namespace LanlaZa.DentalManager.ExtensionAPI.Services
{
    [Guid("8E0C1A11-4D7B-4B5E-9B7A-0A1D2C3B4E01")]
    public interface IDentalOrdersService
    {
        void RegisterCustomStatus(ICustomOrderStatus status);
        IOrderSearch AddNewSearch();
        IDentalOrder GetOrder(string orderId);
        string[] GetSelectedOrders();
        IDentalOrderUpdater GetUpdater();
    }

    [Guid("8E0C1A11-4D7B-4B5E-9B7A-0A1D2C3B4E02")]
    public interface IClientActionsService
    {
        void RegisterAction(IClientAction action);
    }

    /// <summary>The host's key/value store for a plug-in's own values.</summary>
    [Guid("8E0C1A11-4D7B-4B5E-9B7A-0A1D2C3B4E03")]
    public interface IApplicationSettingsService
    {
        string GetValue(string key);
        void SetValue(string key, string value);
    }

    [Guid("8E0C1A11-4D7B-4B5E-9B7A-0A1D2C3B4E04")]
    public interface ISettingsUIService
    {
        void AddSettingsField(ISettingsField field);
        void RegisterAction(ISettingsAction action);
    }

    [Guid("8E0C1A11-4D7B-4B5E-9B7A-0A1D2C3B4E05")]
    public interface IEnvironmentService
    {
        void GetProxySettings(out string proxyUrl, out string proxyUser, out string proxyPassword);
    }
}
