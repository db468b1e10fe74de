/*
 * Gathers a box's status into one flat object. It reports whether the web server, runtime and
 * management processes are running, the box's network, proxy and certificate health, and whether
 * each of four numbered ports is running.
 */
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxHealthAndPortResponse
    {
        public BoxHealthAndPortResponse()
        {
        }

        public bool WebServerRunning { get; set; }
        public bool RuntimeRunning { get; set; }
        public bool ManagementRunning { get; set; }

        // BoxHealth
        public string TimeServerName { get; set; }
        /// <summary>
        /// The LAN state is kept as a string, while the internet state next to it is a bool.
        /// </summary>
        public string LanConnected { get; set; }
        public bool InternetConnected { get; set; }
        public string WifiConnectionName { get; set; }
        public string ProxyAddress { get; set; }
        public bool CertificateValid { get; set; }
        public bool ConnectionEncrypted { get; set; }

        // BoxPortResponse
        public bool Port40404Running { get; set; }
        public bool Port40405Running { get; set; }
        public bool Port40408Running { get; set; }
        public bool Port40409Running { get; set; }
    }
}
