// Stand-in for the host SDK's root contracts (LanlaZa.DentalManager.ExtensionAPI); not the real SDK.
using System;
using LanlaZa.DentalManager.ExtensionAPI.Enums;

namespace LanlaZa.DentalManager.ExtensionAPI
{
    /// <summary>The host's side of a loaded plug-in: its services by interface GUID and its API version.</summary>
    public interface IContext
    {
        object GetService(Guid serviceId);
        string GetApiVersion();
    }

    public interface IExtensionApplication
    {
        void InitializeApp(IContext platformContext);
        void FinalizeApp();
    }

    public interface IExtensionApplicationSettings
    {
        void InitializeApp(IContext platformContext);
        void FinalizeApp();
    }

    /// <summary>A field on the host's settings page; the host asks the field to validate what the user enters.</summary>
    public interface ISettingsField
    {
        string Name { get; }
        string DisplayName { get; }
        SettingsFieldType FieldType { get; }
        bool IsMandatory { get; }
        string Value { get; set; }

        /// <summary>Returns the error to show for this value, or null when it is accepted.</summary>
        string Validate(string value);
    }
}
