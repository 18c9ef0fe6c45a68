using System;
using System.Text.Json.Serialization;

namespace LanlaZa.DesignServiceApplication.Integration.Models
{
    /// <summary>
    /// The design service's answer about an order's design archive: its status and where to download it.
    /// </summary>
    public class DownloadLinkResult
    {
        [JsonPropertyName("order_id")]
        public string OrderId { get; set; }

        [JsonPropertyName("status")]
        public DesignServiceStatus Status { get; set; }

        [JsonPropertyName("url")]
        public Uri Uri { get; set; }

        [JsonPropertyName("error")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// True when the service named an error.
        /// </summary>
        [JsonIgnore]
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);
    }
}
