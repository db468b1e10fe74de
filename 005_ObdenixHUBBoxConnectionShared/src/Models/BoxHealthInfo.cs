/*
 * Reports which box services are running and the state of its time server, LAN, Internet, WiFi and
 * certificate.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxHealthInfo
    {
        public bool WebServerRunning { get; set; }
        public bool RuntimeRunning { get; set; }
        public bool ManagementRunning { get; set; }
        public string TimeServerName { get; set; }
        /// <summary>
        /// A string, unlike the bool InternetConnected, so it can carry more than yes or no.
        /// </summary>
        public string LanConnected { get; set; }
        public bool InternetConnected { get; set; }
        public string WifiConnectionName { get; set; }
        public bool CertificateValid { get; set; }
    }
}
