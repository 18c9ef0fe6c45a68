/*
 * Transfers order archives with plain HttpClient calls. LoadFile streams a GET response into the
 * caller's stream in 80 KB chunks and reports progress in whole percents. UploadFile PUTs a file's
 * bytes to a signed link. A non-success status in either becomes a SendingException carrying the
 * status code.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.HttpServices.Models;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.HttpServices
{
    /// <inheritdoc />
    internal class HttpFileLoader : IHttpFileLoader
    {
        /// <summary>
        /// 81920 bytes, the same default buffer size that Stream.CopyTo uses.
        /// </summary>
        private const int BufferSize = 81920;
        private readonly HttpClient _httpClient;

        public HttpFileLoader(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public async Task LoadFile(string orderId, Uri uri, DownloadProgressSettings progressSettings, Stream stream, CancellationToken token = default)
        {
            Logger.Log.Debug($"Downloading order {orderId}");
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is read as a
            // stream instead of being buffered whole.
            using (var response = await _httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    throw new SendingException(response.ReasonPhrase, (int)response.StatusCode);

                // Null when the server sends no length, and then progress is never reported.
                var length = response.Content.Headers.ContentLength;
                using (var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    var buffer = new byte[BufferSize];
                    long received = 0;
                    // The last reported percent; because it starts at 0, a 0% step is never
                    // reported.
                    byte percent = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                    {
                        await stream.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);
                        received += read;
                        // Reports only when the whole percent changes. For example, with length
                        // 1000 and a first chunk of 250, 250*100/1000 = 25, so the callback gets
                        // 25, and later reads that stay at 25 report nothing.
                        if (length > 0 && (byte)(received * 100 / length) != percent)
                        {
                            percent = (byte)(received * 100 / length);
                            // Both the settings and their callback may be null.
                            progressSettings?.ProgressChangedCallback?.Invoke(percent);
                        }
                    }
                }
            }
        }

        public async Task UploadFile(Uri signedLink, string filePath, CancellationToken token = default)
        {
            Logger.Log.Debug($"Uploading {filePath}");
            // The whole file is read into memory and sent as a single body.
            using (var content = new ByteArrayContent(File.ReadAllBytes(filePath)))
            using (var response = await _httpClient.PutAsync(signedLink, content, token).ConfigureAwait(false))
            {
                // Uses a fixed resource text here, where LoadFile uses the response's reason
                // phrase.
                if (!response.IsSuccessStatusCode)
                    throw new SendingException(ResourceStrings.CantUploadOrder, (int)response.StatusCode);
            }
        }
    }
}
