/*
 * Reads orders from the design service: the list of orders ready for download, one order's
 * download information, and one order's current state. All three go through the private helper,
 * which sends a GET request and parses the JSON reply into the requested type.
 */
using System;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.Integration.Models;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.HttpServices
{
    /// <inheritdoc />
    /// <remarks>The location id travels in the header that the authenticated client adds.</remarks>
    internal class OrdersQuery : IOrdersQuery
    {
        private readonly IHttpSender _httpSender;

        public OrdersQuery(IHttpSender httpSender)
        {
            _httpSender = httpSender ?? throw new ArgumentNullException(nameof(httpSender));
        }

        /// <summary>
        /// The query string carries the enum name, giving "?status=ready_for_download".
        /// </summary>
        public Task<DownloadLinkResult[]> GetLinksForOrders(string locationId, CancellationToken token = default) =>
            Get<DownloadLinkResult[]>($"{Consts.DesignServiceOrdersUrl}?status={DesignServiceStatus.ready_for_download}", "Getting orders ready for download", token);

        /// <summary>
        /// The order id is escaped so that characters such as "/" or "?" stay inside its own path
        /// segment.
        /// </summary>
        public Task<DownloadLinkResult> GetDownloadInfo(string locationId, string orderId, CancellationToken token = default) =>
            Get<DownloadLinkResult>($"{Consts.DesignServiceOrdersUrl}/{Uri.EscapeDataString(orderId)}/download", $"Getting download link of order {orderId}", token);

        public Task<DownloadLinkResult> GetOrder(string locationId, string orderId, CancellationToken token = default) =>
            Get<DownloadLinkResult>($"{Consts.DesignServiceOrdersUrl}/{Uri.EscapeDataString(orderId)}", $"Getting order {orderId}", token);

        /// <summary>
        /// The string enum converter lets the reply's "status" text, such as "on_hold", bind to the
        /// DesignServiceStatus member of the same name.
        /// </summary>
        private Task<T> Get<T>(string uri, string operation, CancellationToken token) =>
            _httpSender.SendRequestAndParseResponse<T>(new HttpRequestMessage(HttpMethod.Get, uri), operation, new JsonStringEnumConverter(), token);
    }
}
