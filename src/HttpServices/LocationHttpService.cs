/*
 * Gets a location id by posting the user's name and password as JSON, with the token in a header,
 * to the fixed connect URL. The post goes through IHttpSender's dictionary-parsing method, so HTTP
 * errors and JSON error bodies arrive here as SendingException. A response that lacks a non-empty
 * location id is logged and also reported as a 500 SendingException.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.HttpServices.Models;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.HttpServices
{
    /// <inheritdoc />
    internal class LocationHttpService : ILocationHttpService
    {
        private readonly IHttpSender _httpSender;

        public LocationHttpService(IHttpSender httpSender)
        {
            _httpSender = httpSender ?? throw new ArgumentNullException(nameof(httpSender));
        }

        public async Task<string> GetLocation(AuthenticationCredentials credentials, string token, CancellationToken cancellationToken = default)
        {
            Logger.Log.Debug("Trying to get location id");
            // The URI is built from the constant on every call, so a malformed constant throws
            // here before any request is made.
            var connectUri = new Uri(Consts.DesignServiceConnectUrl);
            var location = await GetLocationId(connectUri, token, credentials, cancellationToken).ConfigureAwait(false);
            Logger.Log.Debug("Successfully got location id");
            return location;

        }

        private async Task<string> GetLocationId(Uri uri, string token, AuthenticationCredentials credentials, CancellationToken cancellationToken)
        {
            // The empty default lets a missing key and an empty value take the same failure path
            // below.
            string locationId = "";
            var credentialsRequest = new GetLocationIdRequest
            {
                UserName = credentials.UserName,
                Password = credentials.Password
            };
            var json = JsonSerializer.Serialize(credentialsRequest);
            var request = new HttpRequestMessage()
            {
                RequestUri = uri,
                Method = HttpMethod.Post,
                Headers = { { Consts.DsHeaderKeyToken, token } },
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            // This overload returns every top-level value as a string, so the location id is read
            // as text whatever its JSON type.
            var serverResponse = await _httpSender.SendRequestAndParseResponse(request, "Getting location id", cancellationToken).ConfigureAwait(false);
            if (serverResponse.ContainsKey(Consts.DsResponseKeyLocationId))
                locationId = serverResponse[Consts.DsResponseKeyLocationId];
            if (!string.IsNullOrEmpty(locationId))
                return locationId;
            Logger.Log.Error("No location id in server response.");
            // The whole parsed response is written only at debug level, next to the error entries.
            Logger.Log.Debug(JsonSerializer.Serialize(serverResponse));
            Logger.Log.ErrorFormat(
                    "Failed to get location id, code: {0}, message: {1}", 500, ResourceStrings.CantGetLocationId);
            // The code 500 is fixed here; it does not come from the server's HTTP status.
            throw new SendingException(ResourceStrings.CantGetLocationId, 500);
        }
    }
}
