using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Integration.Models;
using LanlaZa.DesignServiceApplication.Utils;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DesignServiceApplication.Tests
{
    [Collection("Plugin")]
    public class SendTests
    {
        private readonly PluginFixture _fixture;

        public SendTests(PluginFixture fixture) => _fixture = fixture;

        /// <summary>Sends as the send action does: sign-in's location, then the uploader.</summary>
        private async Task<SentOrdersInfo[]> Send(params string[] orderIds)
        {
            // The credentials must be set before the provider's sign-in.
            _fixture.EnterCredentials();
            using (var serviceProvider = _fixture.NewServiceProvider())
            {
                var locationId = await serviceProvider.Provider.GetService<IDesignServiceAuthentication>().GetLocationId();
                var rows = await serviceProvider.Provider.GetService<IOrdersUploader>().SendOrders(locationId, orderIds, CancellationToken.None);
                return rows.ToArray();
            }
        }

        private string ArchivedScan(string orderId)
        {
            using (var archive = new ZipArchive(new MemoryStream(_fixture.Service.Files[_fixture.Service.Orders[orderId].ArchiveKey])))
            using (var reader = new StreamReader(archive.GetEntry("scan.stl").Open()))
                return reader.ReadToEnd();
        }

        [Fact]
        public async Task SelectedOrdersAreSentAndMarkedSentForDesign()
        {
            // S1 and S2 both have a scan file, so both are accepted.
            var rows = await Send("S1", "S2");

            // A status id of 0 marks an accepted row, and the rows come back in the order the ids
            // were given.
            Assert.All(rows, row => Assert.Equal(0, row.OrderStatusId));
            Assert.Equal(new[] { "S1", "S2" }, rows.Select(r => r.OrderName));
            Assert.Equal(ResourceStrings.ReadyToSubmit, rows[0].Description);
            foreach (var id in new[] { "S1", "S2" })
            {
                Assert.Equal("pending", _fixture.Service.Orders[id].Status);
                Assert.Equal("scan of " + id, ArchivedScan(id));
                var order = _fixture.Host.Orders.Orders.Single(o => o.Id == id);
                Assert.Equal(Utilities.DsStatusToInternal(DesignServiceStatus.sent_for_design), order.CustomStatus);
                // The host now lists the order under a search whose name ends with the
                // sent-for-design status text.
                Assert.Contains(_fixture.Host.Orders.MatchingSearches(order), s => s.Name.EndsWith(ResourceStrings.DsOrderStatusSentForDesign));
            }
        }

        [Fact]
        public async Task RefusedAndEmptyOrdersGetTheirOwnRows()
        {
            // The first send makes D1 and M1 known to the service. The operator then moves M1 into
            // design, so the second send refuses each of them for a different reason.
            await Send("D1", "M1");
            _fixture.Operator("M1", "design_in_progress");

            var rows = await Send("S3", "D1", "M1");

            // Rows follow the ids: S3 has no files, so it gets the no-data row with status id 2.
            // D1 gets the already-sent code, and M1 gets the code for its design-in-progress
            // status.
            Assert.Equal(ResourceStrings.NoDataToSend, rows[0].Description);
            Assert.Equal(2, rows[0].OrderStatusId);
            Assert.Equal(Consts.ResponseCodeCantSendCheckoutOrder, rows[1].ResponseCode);
            Assert.Equal(string.Format(ResourceStrings.CouldntSendOrderFmt, "D1"), rows[1].Description);
            Assert.Equal(Consts.ResponseCodeCantSendOrderInStatus, rows[2].ResponseCode);
            Assert.Equal(string.Format(ResourceStrings.CouldntSendOrderInStateFmt, "M1", ResourceStrings.DsOrderStatusDesignInProgress), rows[2].Description);
            // S3 never reached the service.
            Assert.False(_fixture.Service.Orders.ContainsKey("S3"));
        }

        /// <summary>
        /// Codes 0 and 200 give 0, codes 42 and 43 give 1, and code 201 gives 2; no other codes are
        /// covered.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(200, 0)]
        [InlineData(42, 1)]
        [InlineData(43, 1)]
        [InlineData(201, 2)]
        public void SentOrdersInfoMapsResponseCodes(int responseCode, int orderStatusId) =>
            Assert.Equal(orderStatusId, new SentOrdersInfo(responseCode, "order", "", "").OrderStatusId);
    }
}
