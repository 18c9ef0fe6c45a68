/*
 * Settings-page button that clears the stored sign-in and tells the user. The service provider
 * lives only for the synchronous SignOut call, and the message is shown after the provider is
 * disposed.
 */
using System.Windows.Forms;
using LanlaZa.DentalManager.ExtensionAPI.Actions;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Utils;
using Microsoft.Extensions.DependencyInjection;

namespace LanlaZa.DesignServiceApplication.Settings
{
    /// <summary>
    /// Settings button that forgets the stored sign-in.
    /// </summary>
    public class SettingsActionLogOut : ISettingsAction
    {
        public string Caption => ResourceStrings.BtnCaptionLogOut;

        public void Execute()
        {
            var settings = DesignServiceApplicationSettings.Instance;
            string message;
            using (var serviceProvider = new InternalServiceProvider(settings.PlatformContext, settings))
                message = serviceProvider.Provider.GetService<IDesignServiceAuthentication>().SignOut();
            MessageBox.Show(message, ResourceStrings.ApplicationName);
        }
    }
}
