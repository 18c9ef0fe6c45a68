using System;
using System.Linq;
using LanlaZa.DentalManager.ExtensionAPI.Enums;
using LanlaZa.DesignServiceApplication;
using LanlaZa.DesignServiceApplication.Integration.Models;
using LanlaZa.DesignServiceApplication.Utils;
using Xunit;

namespace DesignServiceApplication.Tests
{
    [Collection("Plugin")]
    public class LoadAndSettingsTests
    {
        private readonly PluginFixture _fixture;

        public LoadAndSettingsTests(PluginFixture fixture) => _fixture = fixture;

        [Fact]
        public void HostLoadsThePlugin()
        {
            var host = _fixture.Host;
            var statuses = host.Orders.CustomStatuses;
            // Eighteen distinct ids, so no two registered statuses share one.
            Assert.Equal(18, statuses.Select(s => s.StatusId).Distinct().Count());
            Assert.Contains(statuses, s => s.Description == ResourceStrings.DsOrderStatusReadyForDownload);

            Assert.Equal(3, host.Orders.Searches.Count);
            // The third search, named for all other statuses, has three conditions. The first is
            // kept as is and is on the order status column; the next two are inverted.
            var otherStatuses = host.Orders.Searches[2];
            Assert.Equal($"{ResourceStrings.ApplicationName}: {ResourceStrings.FilterAllOtherStatuses}", otherStatuses.Name);
            Assert.Equal(new[] { false, true, true }, otherStatuses.Conditions.Select(c => c.Inverse));
            Assert.Equal(SearchColumn.OrderStatus, otherStatuses.Conditions[0].ColumnID);

            Assert.Equal(2, host.ClientActions.Actions.Count);
            // The fields and the buttons must appear in exactly this order; the tests below reach
            // the fields by index.
            Assert.Equal(new[] { Consts.OptionKeyUserName, Consts.OptionKeyPassword, Consts.MaxDegreeOfParallelism },
                host.Settings.Fields.Select(f => f.Name));
            Assert.Equal(new[] { ResourceStrings.BtnCaptionSignIn, ResourceStrings.BtnCaptionLogOut, ResourceStrings.BtnCaptionAbout },
                host.Settings.Actions.Select(a => a.Caption));
        }

        [Fact]
        public void SettingsPageValidatesItsFields()
        {
            var settings = _fixture.Host.Settings;
            var parallelism = settings.Fields[2];
            // The largest value accepted is twice the processor count, e.g. 16 on 8 cores. Here 0
            // and cap + 1 are refused, while cap itself is accepted.
            var cap = Environment.ProcessorCount * 2;

            Assert.Equal(ResourceStrings.EmptyMandatory, settings.Fields[1].Validate(""));
            Assert.Equal(ResourceStrings.MaxDegreeOfParallelismInvalidFormat, settings.EnterValue(parallelism, "abc"));
            Assert.Equal(string.Format(ResourceStrings.MaxDegreeOfParallelismOutOfRange, cap), settings.EnterValue(parallelism, "0"));
            Assert.NotNull(settings.EnterValue(parallelism, (cap + 1).ToString()));

            // A valid entry returns null and is stored in the settings singleton. An empty entry
            // is accepted as well and falls back to 3.
            Assert.Null(settings.EnterValue(parallelism, cap.ToString()));
            Assert.Equal((uint)cap, DesignServiceApplicationSettings.Instance.MaxDegreeOfParallelism);
            Assert.Null(settings.EnterValue(parallelism, ""));
            Assert.Equal(3u, DesignServiceApplicationSettings.Instance.MaxDegreeOfParallelism);
        }

        [Fact]
        public void EveryStatusMapsToItsOwnId()
        {
            // The status at zero-based position i in declaration order must map to a GUID that
            // ends in i + 1 written as two hex digits. For example, the first status ends in 01
            // and the eleventh in 0B.
            var statuses = (DesignServiceStatus[])Enum.GetValues(typeof(DesignServiceStatus));
            for (var i = 0; i < statuses.Length; i++)
                Assert.Equal(Guid.Parse($"53746174-7573-4944-0000-0000000000{i + 1:X2}"), Utilities.DsStatusToInternal(statuses[i]));
        }
    }
}
