using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Obdenix.Common.Logging;

namespace Obdenix.Common.Helpers
{
    /// <summary>
    /// Defines the method used for connecting to a Wi-Fi network.
    /// </summary>
    public enum WifiMethod
    {
        /// <summary>
        /// Use the default method.
        /// </summary>
        Default,

        /// <summary>
        /// Use Enterprise authentication.
        /// </summary>
        Enterprise,

        /// <summary>
        /// Use Wi-Fi Protected Setup (WPS).
        /// </summary>
        Wps
    }
}
