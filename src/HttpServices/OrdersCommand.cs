/*
 * Issues the two state-changing calls on the design service's orders through the injected sender.
 * One creates an order from an archive that is already in storage, and the other marks an existing
 * order complete. Each method builds one HttpRequestMessage and awaits the sender, so failures
 * surface as whatever the sender throws.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.Integration.Models;

namespace LanlaZa.DesignServiceApplication.HttpServices
{
    /// <inheritdoc />
    /// <remarks>The location id travels in the header that the authenticated client adds.</remarks>
    internal class OrdersCommand : IOrdersCommand
    {
        private readonly IHttpSender _httpSender;

        public OrdersCommand(IHttpSender httpSender)
        {
            // A null sender is refused here so that every later call can use the field without a
            // check.
            _httpSender = httpSender ?? throw new ArgumentNullException(nameof(httpSender));
        }

        public async Task CreateOrder(string locationId, string storageKey, CancellationToken token = default)
        {
            // The order is created from headers alone, with no body. The storage key returned by
            // the upload names the archive, and the source header names this application.
            var request = new HttpRequestMessage(HttpMethod.Post, Consts.DesignServiceOrdersUrl)
            {
                Headers =
                {
                    { Consts.DsHeaderKeyStorageKey, storageKey },
                    { Consts.DsHeaderKeySource, Consts.AppInternalName }
                }
            };
            // The parsed reply is not used; the call only has to succeed.
            await _httpSender.SendRequestAndParseResponse(request, "Creating order", token).ConfigureAwait(false);
        }

        public async Task CompleteOrder(string locationId, string orderId, CancellationToken token = default)
        {
            // Produces the body {"status":"complete"}, since the enum name is sent exactly as
            // spelled.
            var json = JsonSerializer.Serialize(new { status = DesignServiceStatus.complete.ToString() });
            // Escaping keeps an id such as "a/b" as one path segment, "a%2Fb".
            var request = new HttpRequestMessage(HttpMethod.Put, $"{Consts.DesignServiceOrdersUrl}/{Uri.EscapeDataString(orderId)}")
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            await _httpSender.SendRequest(request, $"Completing order {orderId}", token).ConfigureAwait(false);
        }
    }
}
