/*
 * Obtains an access token by posting a form-encoded client-credentials request to the
 * authentication endpoint and reading the token field from the parsed reply. A reply without a
 * non-empty token becomes a SendingException with code 500. Callers therefore see one error type
 * both for a failed call and for an unusable answer.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.HttpServices
{
    /// <inheritdoc />
    internal class TokenHttpService : ITokenHttpService
    {
        private readonly IHttpSender _httpSender;

        public TokenHttpService(IHttpSender httpSender)
        {
            _httpSender = httpSender ?? throw new ArgumentNullException(nameof(httpSender));
        }

        public async Task<string> GetToken(CancellationToken cancellationToken = default)
        {
            Logger.Log.Debug("Trying to get token");
            // The client id and secret are held as bytes and sent Base64-encoded; grant type and
            // scope go as they are.
            var request = new HttpRequestMessage(HttpMethod.Post, Consts.DesignServiceContourAuthUrl)
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { Consts.DsAuthKeyClientId, Convert.ToBase64String(Consts.DsAuthCommonClientId) },
                    { Consts.DsAuthKeyClientSecret, Convert.ToBase64String(Consts.DsAuthCommonClientSecret) },
                    { Consts.DsAuthKeyGrantType, Consts.DsAuthValueGrantType },
                    { Consts.DsAuthKeyScope, Consts.DsAuthValueScope }
                })
            };
            var serverResponse = await _httpSender.SendRequestAndParseResponse(request, "Getting token", cancellationToken).ConfigureAwait(false);
            // A token field that is present but empty counts as missing.
            if (serverResponse.TryGetValue(Consts.DsResponseKeyToken, out var token) && !string.IsNullOrEmpty(token))
            {
                Logger.Log.Debug("Successfully got token");
                return token;
            }
            Logger.Log.Error("No token in server response.");
            throw new SendingException(ResourceStrings.CantGetToken, 500);
        }
    }
}
