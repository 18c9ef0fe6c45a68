// Stand-in for the DentalManager host program's services: orders kept in a folder (one subfolder an
// order), statuses, searches, actions and settings in memory. Not the real host.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LanlaZa.DentalManager.ExtensionAPI;
using LanlaZa.DentalManager.ExtensionAPI.Actions;
using LanlaZa.DentalManager.ExtensionAPI.Enums;
using LanlaZa.DentalManager.ExtensionAPI.Orders;
using LanlaZa.DentalManager.ExtensionAPI.Services;

namespace DentalManagerHost
{
    public class HostOrder : IDentalOrder
    {
        public HostOrder(string folder) => Folder = folder;

        public string Folder { get; }
        public string Id => Path.GetFileName(Folder);
        public OrderStatus Status { get; set; } = OrderStatus.Scanned;
        public Guid CustomStatus { get; private set; }
        public bool Locked { get; private set; }

        public string GetName() => Id;
        public OrderStatus GetStatus() => Status;
        public void SetCustomStatus(Guid customStatusId) => CustomStatus = customStatusId;

        public string[] ExportFiles(string targetFolder) =>
            Directory.GetFiles(Folder, "*", SearchOption.AllDirectories).Select(file =>
            {
                var target = Path.Combine(targetFolder, file.Substring(Folder.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
                return target;
            }).ToArray();

        public void Lock()
        {
            if (Locked) throw new InvalidOperationException($"Order {Id} is locked");
            Locked = true;
        }

        public void Unlock(OrderStatus status)
        {
            Locked = false;
            Status = status;
        }
    }

    public class HostSearchCondition : IOrderSearchCondition
    {
        public SearchColumn ColumnID { get; set; }
        public SearchMode SearchMode { get; set; }
        public SearchType SearchType { get; set; }
        public string Text { get; set; }
        public bool Inverse { get; set; }

        public bool Matches(string value)
        {
            // Begins, the only search mode, is a prefix test.
            var found = (value ?? string.Empty).StartsWith(Text, StringComparison.OrdinalIgnoreCase);
            return found != Inverse;
        }

        public override string ToString() => $"{(Inverse ? "not " : "")}{ColumnID} {SearchMode} \"{Text}\"";
    }

    public class HostSearch : IOrderSearch
    {
        public string Name { get; set; }
        public List<HostSearchCondition> Conditions { get; } = new List<HostSearchCondition>();

        public IOrderSearchCondition AddSearchCondition()
        {
            var condition = new HostSearchCondition();
            Conditions.Add(condition);
            return condition;
        }
    }

    public class HostOrdersService : IDentalOrdersService, IDentalOrderUpdater
    {
        public HostOrdersService(string ordersFolder, string pluginName)
        {
            PluginName = pluginName;
            foreach (var folder in Directory.GetDirectories(ordersFolder).OrderBy(f => f))
                Orders.Add(new HostOrder(folder));
        }

        public string PluginName { get; }
        public List<HostOrder> Orders { get; } = new List<HostOrder>();
        public List<ICustomOrderStatus> CustomStatuses { get; } = new List<ICustomOrderStatus>();
        public List<HostSearch> Searches { get; } = new List<HostSearch>();
        public List<string> Selected { get; } = new List<string>();

        public void RegisterCustomStatus(ICustomOrderStatus status) => CustomStatuses.Add(status);

        public IOrderSearch AddNewSearch()
        {
            var search = new HostSearch();
            Searches.Add(search);
            return search;
        }

        public IDentalOrder GetOrder(string orderId) => Orders.FirstOrDefault(o => o.Id == orderId);
        public string[] GetSelectedOrders() => Selected.ToArray();
        public IDentalOrderUpdater GetUpdater() => this;

        public void UpdateOrderFiles(IDentalOrder order, string[] files, UpdateOrderOperationKind kind)
        {
            var hostOrder = (HostOrder)order;
            foreach (var file in files)
                using (var archive = ZipFile.OpenRead(file))
                    foreach (var entry in archive.Entries.Where(e => e.Name.Length > 0))
                    {
                        var target = Path.Combine(hostOrder.Folder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
        }

        /// <summary>The order's status column: the plug-in's name for a custom status, else the host's status.</summary>
        public string StatusText(HostOrder order) => order.CustomStatus == Guid.Empty ? order.Status.ToString() : PluginName;

        public string StatusDescription(HostOrder order) =>
            CustomStatuses.FirstOrDefault(s => s.StatusId == order.CustomStatus)?.Description ?? string.Empty;

        public IEnumerable<HostSearch> MatchingSearches(HostOrder order) => Searches.Where(search => search.Conditions.All(c =>
            c.Matches(c.ColumnID == SearchColumn.OrderStatus ? StatusText(order) : StatusDescription(order))));
    }

    public class HostClientActionsService : IClientActionsService
    {
        public List<IClientAction> Actions { get; } = new List<IClientAction>();
        public void RegisterAction(IClientAction action) => Actions.Add(action);
    }

    public class HostSettingsService : IApplicationSettingsService, ISettingsUIService, IEnvironmentService
    {
        private readonly string[] _proxy;

        public HostSettingsService(string proxyUrl = null, string proxyUser = null, string proxyPassword = null) =>
            _proxy = new[] { proxyUrl, proxyUser, proxyPassword };

        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
        public List<ISettingsField> Fields { get; } = new List<ISettingsField>();
        public List<ISettingsAction> Actions { get; } = new List<ISettingsAction>();

        public string GetValue(string key) => Values.TryGetValue(key, out var value) ? value : null;
        public void SetValue(string key, string value) => Values[key] = value;
        public void AddSettingsField(ISettingsField field) => Fields.Add(field);
        public void RegisterAction(ISettingsAction action) => Actions.Add(action);

        public void GetProxySettings(out string proxyUrl, out string proxyUser, out string proxyPassword)
        {
            proxyUrl = _proxy[0];
            proxyUser = _proxy[1];
            proxyPassword = _proxy[2];
        }

        /// <summary>Enters a value as the settings page does: the field's own validation decides.</summary>
        /// <returns>The field's error, or null when the value was taken</returns>
        public string EnterValue(ISettingsField field, string value)
        {
            var error = field.Validate(value);
            if (error == null) field.Value = value;
            return error;
        }
    }
}
