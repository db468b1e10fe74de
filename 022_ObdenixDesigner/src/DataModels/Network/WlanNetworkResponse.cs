/*
 * Holds data only: a list of available WLAN networks, each with its connection flag, SSID, signal
 * and encryption details.
 */
using System.Collections.Generic;

namespace Obdenix.Designer.DataModels.Network
{
    public class WlanNetworkResponse
    {
        public List<WlanNetwork> AvailableNetworks { get; set; }

        public class WlanNetwork
        {
            public bool Connected { get; set; }
            public int KHz { get; set; }
            public string Encryption { get; set; }
            public string Security { get; set; }
            public int Signal { get; set; }
            public string Ssid { get; set; }
        }
    }
}
