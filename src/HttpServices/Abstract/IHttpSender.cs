using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace LanlaZa.DesignServiceApplication.HttpServices.Abstract
{
    /// <summary>
    /// Sends requests to the design service and turns its failures into <see cref="Utils.SendingException"/>.
    /// </summary>
    public interface IHttpSender : IDisposable
    {
        /// <summary>
        /// Send a request whose answer carries nothing to read
        /// </summary>
        Task SendRequest(HttpRequestMessage request, string operation, CancellationToken token = default);

        /// <summary>
        /// Send a request and read its JSON answer as <typeparamref name="T"/>
        /// </summary>
        Task<T> SendRequestAndParseResponse<T>(HttpRequestMessage request, string operation, JsonConverter customConverter = null, CancellationToken token = default);

        /// <summary>
        /// Send a request and read its JSON answer as a flat dictionary
        /// </summary>
        Task<Dictionary<string, string>> SendRequestAndParseResponse(HttpRequestMessage request, string operation, CancellationToken token = default);
    }
}
