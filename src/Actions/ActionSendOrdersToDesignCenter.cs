/*
 * Sends the host's selected orders to the design service. A scoped service provider supplies the
 * order service, authentication and uploader. The location id is fetched and the orders are
 * uploaded on a pool thread while the calling thread blocks for the result. Any failure is logged
 * and shown in a message box, and the action ends there. On success the provider is disposed, a
 * dialog lists each order's answer, and after it closes the design service's page is opened.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanlaZa.DentalManager.ExtensionAPI.Actions;
using LanlaZa.DesignServiceApplication.Forms;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Utils;
using Microsoft.Extensions.DependencyInjection;

namespace LanlaZa.DesignServiceApplication.Actions
{
    /// <summary>
    /// Order action that sends the selected orders to the design service.
    /// </summary>
    public class ActionSendOrdersToDesignCenter : IClientAction
    {
        private Image _icon;

        public string Caption => ResourceStrings.UploadOrdersToDesignServiceTitle;

        public Image Icon => _icon ?? (_icon = Utilities.GetResourceImage(Consts.UploadButtonResourceName));

        public void Execute()
        {
            var context = DesignServiceApplication.Instance.PlatformContext;
            if (!Utilities.CanRunOrderAction(context)) return;

            // Declared outside the provider's scope so the results can still be shown after the
            // provider is disposed.
            List<SentOrdersInfo> sentOrders;
            using (var serviceProvider = new InternalServiceProvider(context, DesignServiceApplicationSettings.Instance))
            {
                var selectedOrders = serviceProvider.Provider.GetService<IOrderService>().GetSelectedOrders();
                // A null selection and an empty one both stop here with a message, and nothing is
                // sent.
                if (selectedOrders == null || selectedOrders.Length == 0)
                {
                    MessageBox.Show(ResourceStrings.NoOrdersSelected, ResourceStrings.ApplicationName);
                    return;
                }

                var authentication = serviceProvider.Provider.GetService<IDesignServiceAuthentication>();
                var uploader = serviceProvider.Provider.GetService<IOrdersUploader>();
                try
                {
                    // Task.Run keeps the awaits off the calling thread, so blocking on GetResult
                    // doesn't wait for continuations posted back to that thread.
                    // GetAwaiter().GetResult() rethrows the original exception rather than an
                    // AggregateException, so the catch shows its own message.
                    sentOrders = Task.Run(async () =>
                    {
                        // SendOrders needs the location id, so the two calls run one after the
                        // other.
                        var locationId = await authentication.GetLocationId(CancellationToken.None).ConfigureAwait(false);
                        return await uploader.SendOrders(locationId, selectedOrders, CancellationToken.None).ConfigureAwait(false);
                    }).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Sending orders failed", e);
                    MessageBox.Show(e.Message, ResourceStrings.ApplicationName);
                    return;
                }
            }

            using (var form = new SentOrdersStatusForm(sentOrders))
                form.ShowDialog();
            // Reached only after a successful send, once the status dialog has been closed.
            Utilities.OpenLink(Consts.DesignServiceServerUrl);
        }
    }
}
