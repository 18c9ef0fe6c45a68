/*
 * JSON body of the connect request, whose field names on the wire come from the Consts keys rather
 * than the C# property names.
 */
using System.Text.Json.Serialization;

namespace LanlaZa.DesignServiceApplication.HttpServices.Models
{
    /// <summary>
    /// Body of the connect request.
    /// </summary>
    public class GetLocationIdRequest
    {
        [JsonPropertyName(Consts.DsAuthKeyUsername)]
        public string UserName { get; set; }

        [JsonPropertyName(Consts.DsAuthKeyPassword)]
        public string Password { get; set; }
    }
}
