/*
 * Wraps the networks a WiFi scan reports; each has an SSID and a connected flag, and its signal,
 * security, encryption and frequency are strings.
 */
using Newtonsoft.Json;

namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxWiFi
    {
        [JsonProperty("AvailableNetworks")]
        public AvailableNetwork[] AvailableNetworks { get; set; }
    }

    public class AvailableNetwork
    {
        /// <summary>
        /// Maps the uppercase JSON key SSID onto the Ssid property.
        /// </summary>
        [JsonProperty("SSID")]
        public string Ssid { get; set; }

        [JsonProperty("Connected")]
        public bool Connected { get; set; }

        [JsonProperty("Signal")]
        public string Signal { get; set; }

        [JsonProperty("Security")]
        public string Security { get; set; }

        [JsonProperty("Encryption")]
        public string Encryption { get; set; }

        [JsonProperty("KHz")]
        public string KHz { get; set; }
    }
}
