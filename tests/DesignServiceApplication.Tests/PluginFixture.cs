using System;
using System.IO;
using DentalManagerHost;
using Xunit;

namespace DesignServiceApplication.Tests
{
    /// <summary>
    /// The plug-in's singletons live for the whole test process, so the host stand-in loads it once
    /// for every test.
    /// </summary>
    public class PluginFixture : IDisposable
    {
        public PluginFixture()
        {
            OrdersFolder = Path.Combine(Path.GetTempPath(), "dm-orders-" + Guid.NewGuid().ToString("N"));
            foreach (var order in new[] { "A1", "A2", "A3" })
                Directory.CreateDirectory(Path.Combine(OrdersFolder, order));
            Host = new Host(OrdersFolder);
            Host.Load();
        }

        public string OrdersFolder { get; }
        public Host Host { get; }

        public void Dispose()
        {
            Host.Plugin.FinalizeApp();
            Directory.Delete(OrdersFolder, true);
        }
    }

    [CollectionDefinition("Plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
