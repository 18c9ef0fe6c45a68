/*
 * Registers the extension with the host platform by reporting its names, site option ID and
 * minimum API version, and by handing out the application and settings singletons. Start-up passes
 * the platform context first to the application singleton, then to the settings singleton, and
 * logs the versions. Shutdown finalizes the two in reverse order before the base class.
 */
using LanlaZa.DentalManager.ExtensionAPI;
using LanlaZa.DentalManager.ExtensionAPI.Framework;
using LanlaZa.DesignServiceApplication.Utils;
using static LanlaZa.DesignServiceApplication.Utils.Logger;

namespace LanlaZa.DesignServiceApplication
{
    public class DesignServiceApplicationInfo : ExtensionApplicationInfo
    {
        public override string GetMinSupportedApiVersion()
        {
            return "0.2";
        }

        public override string GetDisplayName()
        {
            return ResourceStrings.ApplicationName;
        }
        
        public override string GetInternalName() => Consts.AppInternalName;
        public override string GetSiteOptionID() => Consts.SiteOptionId;

        public override void InitializeApp(IContext platformContext)
        {
            base.InitializeApp(platformContext);

            // Both singletons receive the context before the null check below, so a null context
            // still reaches them. Only the version logging is skipped.
            DesignServiceApplication.Instance.InitializeApp(platformContext);
            DesignServiceApplicationSettings.Instance.InitializeApp(platformContext);

            if(platformContext == null) return;
            
            string platformContextVersion = platformContext.GetApiVersion();

            Log.InfoFormat("Platform context version is {0}", platformContextVersion);
            Log.InfoFormat("Plugin version is {0}", Utilities.GetPluginVersion());
        }

        public override void FinalizeApp()
        {
            // Finalization runs in the reverse of initialization order: settings first, then the
            // application, then the base class.
            DesignServiceApplicationSettings.Instance.FinalizeApp();
            DesignServiceApplication.Instance.FinalizeApp();
            
            base.FinalizeApp();
            
            Log.Info("Platform context is finalized");
        }

        public override IExtensionApplication GetApplication()
        {
            return DesignServiceApplication.Instance;
        }

        public override IExtensionApplicationSettings GetApplicationSettings()
        {
            return DesignServiceApplicationSettings.Instance;
        }
    }
}
