/*
 * Host order action that, when the platform context allows order actions, shows the download
 * dialog modally. It builds a scoped service provider from the context and the plug-in settings,
 * and hands the dialog the downloader, order service and authentication it resolves. The form and
 * the provider are both disposed once the dialog closes.
 */
using System.Drawing;
using LanlaZa.DentalManager.ExtensionAPI.Actions;
using LanlaZa.DesignServiceApplication.Forms;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Utils;
using Microsoft.Extensions.DependencyInjection;

namespace LanlaZa.DesignServiceApplication.Actions
{
    /// <summary>
    /// Order action that opens the dialog that downloads finished designs into their orders.
    /// </summary>
    public class ActionDownloadOrdersFromDesignCenter : IClientAction
    {
        /// <summary>
        /// Loaded on the first read of Icon and reused for every later read.
        /// </summary>
        private Image _icon;

        public string Caption => ResourceStrings.DownloadOrdersFromDesignServiceTitle;

        public Image Icon => _icon ?? (_icon = Utilities.GetResourceImage(Consts.DownloadButtonResourceName));

        public void Execute()
        {
            var context = DesignServiceApplication.Instance.PlatformContext;
            // Returns without showing anything when the context doesn't allow an order action.
            if (!Utilities.CanRunOrderAction(context)) return;

            // The provider is disposed after the form, because nested using blocks close in
            // reverse order, so the services outlive the dialog that uses them.
            using (var serviceProvider = new InternalServiceProvider(context, DesignServiceApplicationSettings.Instance))
            using (var form = new DownloadOrdersForm(
                serviceProvider.Provider.GetService<IOrdersDownloader>(),
                serviceProvider.Provider.GetService<IOrderService>(),
                serviceProvider.Provider.GetService<IDesignServiceAuthentication>()))
            {
                form.ShowDialog();
            }
        }
    }
}
