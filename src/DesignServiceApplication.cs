/*
 * Hooks the design-service extension into the host at start-up. If the host supplies an orders
 * service, it registers a custom order status for each design-service status that maps to a
 * non-empty GUID, then adds three saved order searches. If the host supplies a client actions
 * service, it registers the send and download actions. A lazily created static instance acts as
 * the shared entry point.
 */
using System;
using System.Collections.Generic;
using LanlaZa.DentalManager.ExtensionAPI;
using LanlaZa.DentalManager.ExtensionAPI.Actions;
using LanlaZa.DentalManager.ExtensionAPI.Enums;
using LanlaZa.DentalManager.ExtensionAPI.Framework;
using LanlaZa.DentalManager.ExtensionAPI.Orders;
using LanlaZa.DentalManager.ExtensionAPI.Services;
using LanlaZa.DesignServiceApplication.Actions;
using LanlaZa.DesignServiceApplication.Integration.Models;
using LanlaZa.DesignServiceApplication.Orders;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication
{
    public class DesignServiceApplication : ExtensionApplication
    {
        private static DesignServiceApplication _instance;
        /// <summary>
        /// Created on first access and reused afterwards, so every caller shares the same
        /// application object.
        /// </summary>
        public static DesignServiceApplication Instance => _instance ?? (_instance = new DesignServiceApplication());

        public override void InitializeApp(IContext platformContext)
        {
            base.InitializeApp(platformContext);

            if (platformContext?.GetService(typeof(IDentalOrdersService).GUID) is IDentalOrdersService ordersService)
            {
                foreach (DesignServiceStatus dsStatus in Enum.GetValues(typeof(DesignServiceStatus)))
                {
                    Guid statusGuid = Utilities.DsStatusToInternal(dsStatus);
                    // Statuses that map to Guid.Empty get no custom status, so only mapped values
                    // are registered with the host.
                    if (statusGuid != Guid.Empty)
                        ordersService.RegisterCustomStatus(new DesignServiceOrderCustomStatus(statusGuid, Utilities.DsStatusDescription(dsStatus)));
                }

                AddAppSearch(ordersService, new[] { ResourceStrings.DsOrderStatusSentForDesign }, false, $"{ResourceStrings.ApplicationName}: {ResourceStrings.DsOrderStatusSentForDesign}");
                AddAppSearch(ordersService, new[] { ResourceStrings.DsOrderStatusReadyForDownload }, false, $"{ResourceStrings.ApplicationName}: {ResourceStrings.DsOrderStatusReadyForDownload}");
                // Reuses both status texts with inversion set, so the description conditions are
                // negated while the application-name condition stays positive, to pick out this
                // application's orders in any other status.
                AddAppSearch(ordersService, new[] { ResourceStrings.DsOrderStatusSentForDesign, ResourceStrings.DsOrderStatusReadyForDownload }, true, $"{ResourceStrings.ApplicationName}: {ResourceStrings.FilterAllOtherStatuses}");
            }

            if (platformContext?.GetService(typeof(IClientActionsService).GUID) is IClientActionsService clientActionsService)
            {
                clientActionsService.RegisterAction(new ActionSendOrdersToDesignCenter());
                clientActionsService.RegisterAction(new ActionDownloadOrdersFromDesignCenter());
            }
        }

        /// <summary>
        /// Builds one saved search with a fixed first condition that the order status begins with
        /// the application name. It then adds one begins-with condition on the status description
        /// per entry in conditions, each carrying the isInverseSearch flag. If the host returns
        /// null for the search or for any condition, building stops and anything already added
        /// stays in place.
        /// </summary>
        private static void AddAppSearch(IDentalOrdersService ordersService, IEnumerable<string> conditions, bool isInverseSearch, string searchName)
        {
            var search = ordersService.AddNewSearch();
            if (search == null) return;

            search.Name = searchName;

            var searchCondition = search.AddSearchCondition();
            if (searchCondition == null) return;

            searchCondition.ColumnID = SearchColumn.OrderStatus;
            searchCondition.SearchMode = SearchMode.Begins;
            searchCondition.SearchType = SearchType.String;
            searchCondition.Text = ResourceStrings.ApplicationName;
            // Never inverted, so even the inverse search stays limited to statuses that begin with
            // the application name.
            searchCondition.Inverse = false;

            foreach (var condition in conditions)
            {
                searchCondition = search.AddSearchCondition();
                if (searchCondition == null) return;

                searchCondition.ColumnID = SearchColumn.OrderStatusDescription;
                searchCondition.SearchMode = SearchMode.Begins;
                searchCondition.SearchType = SearchType.String;
                searchCondition.Text = condition;
                searchCondition.Inverse = isInverseSearch;
            }
        }
    }
}
