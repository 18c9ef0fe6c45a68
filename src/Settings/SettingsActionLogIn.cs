/*
 * Settings-page button that runs a sign-in and shows the resulting message. A service provider is
 * built for each click and disposed once sign-in ends, before the message box appears.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanlaZa.DentalManager.ExtensionAPI.Actions;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Utils;
using Microsoft.Extensions.DependencyInjection;

namespace LanlaZa.DesignServiceApplication.Settings
{
    /// <summary>
    /// Settings button that signs in with the user name and password of the settings page.
    /// </summary>
    public class SettingsActionLogIn : ISettingsAction
    {
        public string Caption => ResourceStrings.BtnCaptionSignIn;

        public void Execute()
        {
            var settings = DesignServiceApplicationSettings.Instance;
            string message;
            using (var serviceProvider = new InternalServiceProvider(settings.PlatformContext, settings))
            {
                var authentication = serviceProvider.Provider.GetService<IDesignServiceAuthentication>();
                // The UI thread blocks here until sign-in finishes. Task.Run starts SignIn on a
                // pool thread so that its continuations never wait for the blocked UI thread.
                message = Task.Run(() => authentication.SignIn(CancellationToken.None)).GetAwaiter().GetResult();
            }
            MessageBox.Show(message, ResourceStrings.ApplicationName);
        }
    }
}
