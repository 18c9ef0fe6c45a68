using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication;
using LanlaZa.DesignServiceApplication.Forms.ViewModels;
using LanlaZa.DesignServiceApplication.Integration;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Integration.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DesignServiceApplication.Tests
{
    /// <summary>
    /// Shares the single PluginFixture with the other classes of the "Plugin" collection. xUnit
    /// runs the tests of one collection one after another, so the plug-in's singletons and stored
    /// settings are never used by two tests at once.
    /// </summary>
    [Collection("Plugin")]
    public class DownloadTests
    {
        private readonly PluginFixture _fixture;

        public DownloadTests(PluginFixture fixture) => _fixture = fixture;

        /// <summary>
        /// Builds a zip in memory with one entry, design.stl, whose text is "design of " plus the
        /// id, e.g. "design of R1". The using blocks must close the archive before ToArray, because
        /// ZipArchive writes its central directory on dispose.
        /// </summary>
        private static byte[] Design(string orderId)
        {
            var memory = new MemoryStream();
            using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("design.stl").Open(), Encoding.UTF8))
                writer.Write("design of " + orderId);
            return memory.ToArray();
        }

        /// <summary>
        /// The path where the import is expected to put the design: the order's own folder under
        /// the host's orders folder, e.g. OrdersFolder/R1/design.stl.
        /// </summary>
        private string DesignFile(string orderId) => Path.Combine(_fixture.OrdersFolder, orderId, "design.stl");

        /// <summary>Joins the parts as the download action does and hands them to the test.</summary>
        private async Task WithDownloader(System.Func<IOrdersDownloader, string, Task> test)
        {
            // The credentials go in first, so the authentication service has something to get the
            // location with.
            _fixture.EnterCredentials();
            using (var serviceProvider = _fixture.NewServiceProvider())
            {
                var locationId = await serviceProvider.Provider.GetService<IDesignServiceAuthentication>().GetLocationId();
                await test(serviceProvider.Provider.GetService<IOrdersDownloader>(), locationId);
            }
        }

        [Fact]
        public async Task ReadyOrderIsDownloadedImportedAndCompleted()
        {
            _fixture.Operator("R1", "ready_for_download", Design("R1"));
            await WithDownloader(async (downloader, locationId) =>
            {
                // Single picks R1's row from everything the location lists and fails if the row is
                // missing or appears twice.
                var row = (await downloader.LoadOrders(locationId, CancellationToken.None)).Single(r => r.OrderId == "R1");
                Assert.True(row.IsEnabledForDownloading);
                row.IsSelected = true;

                var downloaded = await downloader.DownloadOrders(locationId, new[] { row }, CancellationToken.None);

                Assert.Equal(new[] { row }, downloaded);
                Assert.Equal("design of R1", File.ReadAllText(DesignFile("R1")));
                Assert.Equal(100, row.DownloadProgressPercentage);
                Assert.Equal(DesignServiceStatus.complete, row.Status);
                Assert.Equal("complete", _fixture.Service.Orders["R1"].Status);
            });
        }

        [Fact]
        public async Task UnknownInDesignAndMissingArchiveOrdersAreNotDownloaded()
        {
            _fixture.Operator("R2", "design_in_progress");
            _fixture.Operator("R3", "ready_for_download", Design("R3"));
            _fixture.Service.Files.TryRemove(_fixture.Service.Orders["R3"].DesignKey, out _);
            await WithDownloader(async (downloader, locationId) =>
            {
                var unknown = await downloader.LoadOrder(locationId, "U1", CancellationToken.None);
                Assert.True(unknown.HasDesignServiceError);
                Assert.False(unknown.IsEnabledForDownloading);

                // R2 has a status but is not ready, so it is listed but disabled.
                var inDesign = await downloader.LoadOrder(locationId, "R2", CancellationToken.None);
                Assert.Equal(DesignServiceStatus.design_in_progress, inDesign.Status);
                Assert.False(inDesign.IsEnabledForDownloading);

                // From its status alone R3 still looks downloadable. The missing archive shows
                // only when the download runs: it returns no rows, flags the error, writes no file
                // and leaves the service status unchanged.
                var missing = await downloader.LoadOrder(locationId, "R3", CancellationToken.None);
                Assert.True(missing.IsEnabledForDownloading);
                Assert.Empty(await downloader.DownloadOrders(locationId, new[] { missing }, CancellationToken.None));
                Assert.True(missing.HasDesignServiceError);
                Assert.False(File.Exists(DesignFile("R3")));
                Assert.Equal("ready_for_download", _fixture.Service.Orders["R3"].Status);
            });
        }

        [Fact]
        public async Task WaitsCancelledBeforeTheyTookASlotGiveNoSlotBack()
        {
            _fixture.Operator("C1", "ready_for_download", Design("C1"));
            await WithDownloader(async (downloader, locationId) =>
            {
                // Reads the downloader's private _semaphore by reflection to count its free slots,
                // so renaming that field breaks this test.
                var semaphore = (SemaphoreSlim)typeof(OrdersDownloader)
                    .GetField("_semaphore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(downloader);
                // The number of free slots before anything runs; the last assert compares against
                // it.
                var slots = semaphore.CurrentCount;
                var row = await downloader.LoadOrder(locationId, "C1", CancellationToken.None);
                var cancellation = new CancellationTokenSource();
                // Cancels the token the moment the row enters the waiting-for-import state, that
                // is, after its download and before its import.
                row.PropertyChanged += (sender, e) =>
                {
                    if (row.InternalStatus == ResourceStrings.InternalStatusWaitingForImport) cancellation.Cancel();
                };

                // Cancelled after the download, while the import waits; then while the download waits.
                Assert.Empty(await downloader.DownloadOrders(locationId, new[] { row }, cancellation.Token));
                // The first run ends with the row marked cancelled while it keeps its full
                // download progress.
                Assert.Equal(ResourceStrings.DsOrderStatusCancelled, row.InternalStatus);
                Assert.Equal(100, row.DownloadProgressPercentage);
                // The token is already cancelled here, so this run stops while waiting for a slot,
                // and LoadOrder throws as well.
                Assert.Empty(await downloader.DownloadOrders(locationId, new[] { row }, cancellation.Token));
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => downloader.LoadOrder(locationId, "C1", cancellation.Token));

                // The count must equal the starting value: every slot taken was released, and
                // waits cancelled before they got a slot released none.
                Assert.Equal(slots, semaphore.CurrentCount);
            });
        }
    }
}
