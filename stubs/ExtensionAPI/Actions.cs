// Stand-in for the host SDK's action contracts (LanlaZa.DentalManager.ExtensionAPI.Actions); not the real SDK.
using System.Drawing;

namespace LanlaZa.DentalManager.ExtensionAPI.Actions
{
    /// <summary>An order action in the host's toolbar.</summary>
    public interface IClientAction
    {
        string Caption { get; }
        Image Icon { get; }
        void Execute();
    }

    /// <summary>A button on the host's settings page.</summary>
    public interface ISettingsAction
    {
        string Caption { get; }
        void Execute();
    }
}
