/*
 * Lists the WiFi networks a box can see. Each network has its SSID, signal, security, encryption,
 * KHz value as text, and whether the box is connected to it.
 */
using System.Collections.Generic;
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxWiFiResponse
    {
        public BoxWiFiResponse()
        {
        }

        public List<BoxAvailableNetworkResponse> AvailableNetworks { get; set; }
    }

    public class BoxAvailableNetworkResponse
    {
        public BoxAvailableNetworkResponse()
        {
        }

        public string Ssid { get; set; }
        public string Signal { get; set; }
        public string Security { get; set; }
        public string Encryption { get; set; }
        public string KHz { get; set; }
        public bool Connected { get; set; }
    }
}
