/*
 * Sends HTTP requests through one injected HttpClient and turns failures into SendingException
 * values that carry a message and a numeric code. Every public method goes through
 * CheckSendRequest, which calls the internal SendRequest for the raw response bytes. When the
 * status is not successful, CheckSendRequest tries to read a JSON error body from those bytes. The
 * callers then either drop the bytes, deserialize them into T, or flatten them into a string
 * dictionary. That dictionary path also treats a successful response whose body holds error and
 * status keys as a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json.Serialization;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.HttpServices
{
    /// <inheritdoc cref="IHttpSender"/>
    public class HttpSender : IHttpSender
    {
        /// <summary>
        /// Dispose disposes this client, so the sender owns it after construction.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="httpClient">HttpClient </param>
        public HttpSender(HttpClient httpClient)
        {
            // This sets the process-wide ServicePointManager protocol, not a per-client setting,
            // and it runs again on every construction.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <inheritdoc cref="IHttpSender.SendRequest"/>    
        public async Task SendRequest(HttpRequestMessage request, string operation, CancellationToken token = default) =>
            await CheckSendRequest(request, operation, token).ConfigureAwait(false);

        /// <inheritdoc cref="IHttpSender.SendRequestAndParseResponse{T}"/>
        public async Task<T> SendRequestAndParseResponse<T>(HttpRequestMessage request, string operation, JsonConverter customConverter = null, CancellationToken token = default)
        {
            // Failed or cancelled sends propagate from here unchanged, so the catch below only
            // ever sees deserialization errors.
            var data = await CheckSendRequest(request, operation, token).ConfigureAwait(false);
            T result;
            try
            {
                JsonSerializerOptions options = null;
                // With no converter, options stays null and the serializer's default options are
                // used.
                if (customConverter != null)
                {
                    options = new JsonSerializerOptions();
                    options.Converters.Add(customConverter);
                }
                result = JsonSerializer.Deserialize<T>(data, options);
            }
            catch (Exception)
            {
                Logger.Log.ErrorFormat("{0}: Request is successful, but there is a problem with parsing response.", operation);
                // Any deserialization failure, whatever its type, is reported as code 422 without
                // the response body.
                throw new SendingException(ResourceStrings.CantParseResponse, 422);
            }
            return result;
        }

        /// <inheritdoc cref="IHttpSender.SendRequestAndParseResponse(HttpRequestMessage,string,CancellationToken)"/>
        public async Task<Dictionary<string, string>> SendRequestAndParseResponse(HttpRequestMessage request, string operation, CancellationToken token = default)
        {
            var data = await CheckSendRequest(request, operation, token).ConfigureAwait(false);
            // The bytes are decoded as UTF-8, and an empty body becomes a 204 SendingException
            // before any parsing is tried.
            var jsonResponse = Encoding.UTF8.GetString(data, 0, data.Length);

            if (string.IsNullOrEmpty(jsonResponse))
            {
                Logger.Log.ErrorFormat("{0}: Request is successful, but response is empty.", operation);
                throw new SendingException(ResourceStrings.NoContent, 204);
            }
            Dictionary<string, string> dict;
            try
            {
                 // Values come back as objects; ToString gives a string's content or the raw JSON
                 // text of numbers and nested objects, so {"a":1,"b":{"c":2}} yields "1" and
                 // "{\"c\":2}". A JSON null value, or a body that is just null, makes this chain
                 // throw, and the general catch reports that as 500.
                 dict = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonResponse)
                            .Select(x => new KeyValuePair<string, string>(x.Key, x.Value.ToString()))
                            .ToDictionary(x => x.Key, x => x.Value);
            }
            catch (JsonException)
            {
                Logger.Log.ErrorFormat("{0}: Request is successful, but response is not JSON", operation);
                Logger.Log.DebugFormat("{0}: Full server response: {1}", operation, jsonResponse);
                // A body that is not JSON is itself used as the exception message.
                throw new SendingException(jsonResponse, 500);
            }
            catch (Exception e)
            {
                Logger.Log.ErrorFormat("{0}: Exception while parsing response: {1}", operation, e.Message);
                Logger.Log.DebugFormat("{0}: Full server response: {1}", operation, jsonResponse);
                throw new SendingException(e.Message, 500);
            }
            // A body that has both an error key and a status key counts as an error even though the
            // HTTP status was successful.
            if (dict.ContainsKey(Consts.DsResponseKeyError) && dict.ContainsKey(Consts.DsResponseKeyStatus))
            {
                Logger.Log.DebugFormat("{0}: Server provided JSON error description: {1}", operation, jsonResponse);
                Logger.Log.ErrorFormat("{0}: Server returned error: code {1}, {2}", operation, int.Parse(dict[Consts.DsResponseKeyStatus]),
                    dict[Consts.DsResponseKeyError]);
                throw new SendingException(dict[Consts.DsResponseKeyMessage], int.Parse(dict[Consts.DsResponseKeyStatus]));
            }

            return dict;
        }

        /// <summary>
        /// Check request and parse server response
        /// </summary>
        /// <param name="request">Request</param>
        /// <param name="operation">Logger message format, containing operation info</param>
        /// <param name="token">Token allows to cancel request</param>
        /// <returns>Raw bytes of server response</returns>
        private async Task<byte[]> CheckSendRequest(HttpRequestMessage request, string operation, CancellationToken token = default)
        {
            try
            {
                // With two arguments this resolves to the internal SendRequest that returns bytes,
                // not the public overload.
                return await SendRequest(request, token).ConfigureAwait(false);
            }
            catch (SendingException e)
            {
                Logger.Log.DebugFormat("{0}: Server returned error, original server response: code {1}, {2}", operation,
                    e.ExceptionCode, e.Message);
                // With no body there is nothing more to extract, so the original exception,
                // carrying the reason phrase and HTTP code, is rethrown.
                if (e.ErrorResponse == null || e.ErrorResponse.Length == 0)
                    throw;
                // UTF-8 is tried first, and ASCII only if that yields an empty string.
                var responseString = Encoding.UTF8.GetString(e.ErrorResponse, 0, e.ErrorResponse.Length);
                if (string.IsNullOrEmpty(responseString))
                    responseString = Encoding.ASCII.GetString(e.ErrorResponse, 0, e.ErrorResponse.Length);
                if (string.IsNullOrEmpty(responseString))
                    throw;

                string errMsg = string.Empty;
                // The value 200 marks that no status key was found, so the HTTP code is used later
                // instead.
                int errCode = 200;
                try
                {
                    var errorDescription = JsonSerializer.Deserialize<Dictionary<string, object>>(responseString)
                        .Select(x => new KeyValuePair<string, string>(x.Key, x.Value.ToString()))
                        .ToDictionary(x => x.Key, x => x.Value);
                    Logger.Log.DebugFormat("{0}: Server provided JSON error description: {1}", operation, responseString);
                    if (errorDescription.ContainsKey(Consts.DsResponseKeyMessage))
                        errMsg = errorDescription[Consts.DsResponseKeyMessage];
                    // The error key is checked after the message key, so when both are present the
                    // error text wins.
                    if (errorDescription.ContainsKey(Consts.DsResponseKeyError))
                        errMsg = errorDescription[Consts.DsResponseKeyError];
                    if (errorDescription.ContainsKey(Consts.DsResponseKeyStatus))
                        errCode = int.Parse(errorDescription[Consts.DsResponseKeyStatus]);
                    Logger.Log.ErrorFormat("{0}: Server returned error: code {1}, {2}", operation, errCode, errMsg);
                }
                catch
                {
                    Logger.Log.DebugFormat("{0}: Full server response: {1}", operation, responseString);
                }

                if (!string.IsNullOrEmpty(errMsg))
                {
                    // Body {"error":"x","status":"404"} on an HTTP 400 throws ("x", 404); body
                    // {"message":"m"} on an HTTP 503 keeps errCode at 200 and throws ("m", 503).
                    throw new SendingException(errMsg, errCode == 200 ? e.ExceptionCode : errCode);
                }

                throw;
            }
        }

        /// <summary>
        /// Send request to server
        /// </summary>
        /// <param name="request">Request to send</param>
        /// <param name="token">CancellationToken</param>
        /// <returns>Bytes of received data</returns>
        internal async Task<byte[]> SendRequest(HttpRequestMessage request, CancellationToken token = default)
        {
            if (_httpClient == null)
            {
                return new byte[] { };
            }
            HttpResponseMessage response;
            try
            {
                // Cancellation is rethrown as is, while every other send failure becomes a plain
                // Exception holding only the original message.
                response = await _httpClient.SendAsync(request, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Typical exception: "An error occurred while sending the request. -> No connection could be made because the target machine actively refused it".
                throw new Exception(e.Message);
            }

            byte[] byteResponse;
            try
            {
                byteResponse = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                // The read is not given the token, so cancellation is checked once the bytes have
                // arrived.
                token.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                //Typical exception: "Cannot access a disposed object"
                throw new Exception(e.ToString());
            }
            finally
            {
                // Disposing releases the content only; status code and reason phrase stay readable below.
                response.Dispose();
            }

            // The body is read before this check, so a failed response still hands its bytes to
            // CheckSendRequest through the exception.
            if (!response.IsSuccessStatusCode)
            {
                //Typical exception: "Not Found"
                throw new SendingException(response.ReasonPhrase, (int)response.StatusCode, byteResponse);

            }
            return byteResponse;
        }

        /// <inheritdoc cref="IDisposable.Dispose"/>
        public void Dispose() => _httpClient.Dispose();
    }
}
