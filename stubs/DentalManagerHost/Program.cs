// Stand-in for the DentalManager host program: loads the plug-in and runs typed commands as a user
// would in the host's window. Not the real host.
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaZa.DentalManager.ExtensionAPI;
using LanlaZa.DentalManager.ExtensionAPI.Enums;
using LanlaZa.DentalManager.ExtensionAPI.Services;
using LanlaZa.DesignServiceApplication;

namespace DentalManagerHost
{
    public class Host : IContext
    {
        public const string ApiVersion = "1.0";
        private readonly Dictionary<Guid, object> _services;

        public Host(string ordersFolder, HostSettingsService settings = null)
        {
            Plugin = new DesignServiceApplicationInfo();
            Orders = new HostOrdersService(ordersFolder, Plugin.GetDisplayName());
            Settings = settings ?? new HostSettingsService();
            _services = new Dictionary<Guid, object>
            {
                [typeof(IDentalOrdersService).GUID] = Orders,
                [typeof(IClientActionsService).GUID] = ClientActions,
                [typeof(IApplicationSettingsService).GUID] = Settings,
                [typeof(ISettingsUIService).GUID] = Settings,
                [typeof(IEnvironmentService).GUID] = Settings
            };
        }

        public DesignServiceApplicationInfo Plugin { get; }
        public HostOrdersService Orders { get; }
        public HostClientActionsService ClientActions { get; } = new HostClientActionsService();
        public HostSettingsService Settings { get; }

        public object GetService(Guid serviceId) => _services.TryGetValue(serviceId, out var service) ? service : null;
        public string GetApiVersion() => ApiVersion;

        /// <summary>Refuses a plug-in that needs a newer API, else initializes it with this context.</summary>
        public void Load()
        {
            if (new Version(Plugin.GetMinSupportedApiVersion()) > new Version(ApiVersion))
                throw new InvalidOperationException($"The plug-in needs API {Plugin.GetMinSupportedApiVersion()}, the host has {ApiVersion}");
            Plugin.InitializeApp(this);
        }
    }

    public static class Program
    {
        private const string Help = @"Commands:
  orders               the orders, their status and custom status, and the saved searches each matches
  statuses             the custom statuses the plug-in registered
  searches             the saved searches and their conditions
  select [ID ...]      select these orders (none: clear the selection)
  actions              the order actions
  run N                run order action N
  fields               the settings fields and buttons
  set N [VALUE]        enter VALUE in settings field N
  press N              press settings button N
  help, quit";

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DentalManagerHost.exe ORDERS_FOLDER");
                return 2;
            }
            var host = new Host(args[0]);
            host.Load();
            var plugin = host.Plugin;
            Console.WriteLine($"Loaded {plugin.GetDisplayName()} ({plugin.GetInternalName()}, site option {plugin.GetSiteOptionID()}, version {plugin.GetType().Assembly.GetName().Version}); min API {plugin.GetMinSupportedApiVersion()}, host API {Host.ApiVersion}");
            Console.WriteLine(Help);

            string line;
            while ((line = Prompt()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    if (words[0] == "quit") break;
                    Run(host, words);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"error: {e.Message}");
                }
            }
            plugin.FinalizeApp();
            Console.WriteLine("Plug-in finalized");
            return 0;
        }

        private static string Prompt()
        {
            Console.Write("> ");
            return Console.ReadLine();
        }

        private static void Run(Host host, string[] words)
        {
            var orders = host.Orders;
            var settings = host.Settings;
            int Number() => int.Parse(words[1]);
            switch (words[0])
            {
                case "orders":
                    foreach (var order in orders.Orders)
                        Console.WriteLine($"{order.Id}\t{orders.StatusText(order)}\t{orders.StatusDescription(order)}\t{(order.Locked ? "locked " : "")}searches: {string.Join("; ", orders.MatchingSearches(order).Select(s => s.Name))}");
                    break;
                case "statuses":
                    foreach (var status in orders.CustomStatuses)
                        Console.WriteLine($"{status.StatusId}\t{orders.PluginName}: {status.Description}");
                    break;
                case "searches":
                    foreach (var search in orders.Searches)
                        Console.WriteLine($"{search.Name}: {string.Join(" and ", search.Conditions)}");
                    break;
                case "select":
                    orders.Selected.Clear();
                    orders.Selected.AddRange(words.Skip(1).SelectMany(w => w.Split(' ')).Where(id => orders.GetOrder(id) != null));
                    Console.WriteLine($"selected: {string.Join(" ", orders.Selected)}");
                    break;
                case "actions":
                    for (var i = 0; i < host.ClientActions.Actions.Count; i++)
                        Console.WriteLine($"{i + 1}. {host.ClientActions.Actions[i].Caption} (icon {host.ClientActions.Actions[i].Icon.Size})");
                    break;
                case "run":
                    host.ClientActions.Actions[Number() - 1].Execute();
                    break;
                case "fields":
                    for (var i = 0; i < settings.Fields.Count; i++)
                    {
                        var field = settings.Fields[i];
                        var value = field.FieldType == SettingsFieldType.Password && !string.IsNullOrEmpty(field.Value) ? "****" : field.Value;
                        Console.WriteLine($"{i + 1}. {field.DisplayName} [{field.Name}]{(field.IsMandatory ? " *" : "")} = {value}");
                    }
                    for (var i = 0; i < settings.Actions.Count; i++)
                        Console.WriteLine($"button {i + 1}. {settings.Actions[i].Caption}");
                    break;
                case "set":
                    var error = settings.EnterValue(settings.Fields[Number() - 1], words.Length > 2 ? words[2] : string.Empty);
                    Console.WriteLine(error ?? "saved");
                    break;
                case "press":
                    settings.Actions[Number() - 1].Execute();
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }
    }
}
