// Stand-in for the host SDK's base classes (LanlaZa.DentalManager.ExtensionAPI.Framework); not the real SDK.
using System.Runtime.InteropServices;

namespace LanlaZa.DentalManager.ExtensionAPI.Framework
{
    /// <summary>The type the host creates first; it names the plug-in and hands out its parts.</summary>
    public abstract class ExtensionApplicationInfo
    {
        public IContext PlatformContext { get; private set; }

        public abstract string GetMinSupportedApiVersion();
        public abstract string GetDisplayName();
        public abstract string GetInternalName();
        public abstract string GetSiteOptionID();
        public abstract IExtensionApplication GetApplication();
        public abstract IExtensionApplicationSettings GetApplicationSettings();

        public virtual void InitializeApp(IContext platformContext) => PlatformContext = platformContext;
        public virtual void FinalizeApp() => PlatformContext = null;
    }

    public abstract class ExtensionApplication : IExtensionApplication
    {
        public IContext PlatformContext { get; private set; }

        public virtual void InitializeApp(IContext platformContext) => PlatformContext = platformContext;
        public virtual void FinalizeApp() => PlatformContext = null;
    }

    public abstract class ExtensionApplicationSettings : IExtensionApplicationSettings
    {
        public IContext PlatformContext { get; private set; }

        public virtual void InitializeApp(IContext platformContext) => PlatformContext = platformContext;
        public virtual void FinalizeApp() => PlatformContext = null;
    }

    public static class ExtensionUtils
    {
        /// <summary>Releases an object that the host handed out; only COM objects hold anything to release.</summary>
        public static void ReleaseObject(object obj)
        {
            if (obj != null && Marshal.IsComObject(obj))
                Marshal.ReleaseComObject(obj);
        }
    }
}
