using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using DentalManagerHost;
using DesignService;
using LanlaZa.DesignServiceApplication;
using LanlaZa.DesignServiceApplication.Utils;
using Microsoft.Win32;
using Xunit;

namespace DesignServiceApplication.Tests
{
    /// <summary>
    /// The plug-in's singletons live for the whole test process, so the host stand-in loads it once
    /// for every test, pointed at a design-service stand-in on a free port. The registry is read once,
    /// so ServerUrl is written before that and put back after.
    /// </summary>
    public class PluginFixture : IDisposable
    {
        public const string User = "lab", Password = "secret";

        /// <summary>Orders with files: S, D and M are sent, R downloaded; S3, R2 and U1 have none.</summary>
        private static readonly string[] OrdersWithFiles = { "S1", "S2", "D1", "M1", "R1", "R3" };

        public PluginFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Service = new DesignServiceStub(port, new[] { $"{User}:{Password}" }) { Log = Requests.Enqueue };
            Service.Start();

            object serverUrl, dontOpenLink;
            using (var key = Registry.CurrentUser.CreateSubKey(Consts.RegistryKeyFentaNor))
            {
                serverUrl = key.GetValue(Consts.RegistryKeyServerUrl);
                dontOpenLink = key.GetValue(Consts.RegistryKeyDontOpenLink);
                key.SetValue(Consts.RegistryKeyServerUrl, Service.BaseUrl);
                key.SetValue(Consts.RegistryKeyDontOpenLink, 1);
            }
            // Mono drops every open handle of a key when one of them is closed, as the plug-in does.
            InternalProperties.GetInstance();
            using (var key = Registry.CurrentUser.CreateSubKey(Consts.RegistryKeyFentaNor))
            {
                Restore(key, Consts.RegistryKeyServerUrl, serverUrl);
                Restore(key, Consts.RegistryKeyDontOpenLink, dontOpenLink);
            }

            OrdersFolder = Path.Combine(Path.GetTempPath(), "dm-orders-" + Guid.NewGuid().ToString("N"));
            foreach (var order in new[] { "S1", "S2", "S3", "R1", "R2", "R3", "U1", "D1", "M1" })
                Directory.CreateDirectory(Path.Combine(OrdersFolder, order));
            foreach (var order in OrdersWithFiles)
                File.WriteAllText(Path.Combine(OrdersFolder, order, "scan.stl"), "scan of " + order);
            Host = new Host(OrdersFolder);
            Host.Load();
        }

        public string OrdersFolder { get; }
        public Host Host { get; }
        public DesignServiceStub Service { get; }
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        /// <summary>Enters the credentials on the settings page, as the user does.</summary>
        public void EnterCredentials(string user = User, string password = Password)
        {
            Host.Settings.EnterValue(Host.Settings.Fields[0], user);
            Host.Settings.EnterValue(Host.Settings.Fields[1], password);
        }

        /// <summary>The service's staff set an order's status, with its design archive when given.</summary>
        public void Operator(string orderId, string status, byte[] design = null)
        {
            using (var client = new HttpClient())
                client.PostAsync($"{Service.BaseUrl}/stub/orders/{orderId}?status={status}", new ByteArrayContent(design ?? new byte[0]))
                    .Result.EnsureSuccessStatusCode();
        }

        public InternalServiceProvider NewServiceProvider() =>
            new InternalServiceProvider(Host, DesignServiceApplicationSettings.Instance);

        private static void Restore(RegistryKey key, string name, object value)
        {
            if (value == null) key.DeleteValue(name, false);
            else key.SetValue(name, value);
        }

        public void Dispose()
        {
            Host.Plugin.FinalizeApp();
            Service.Dispose();
            Directory.Delete(OrdersFolder, true);
        }
    }

    [CollectionDefinition("Plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
