/*
 * Carries the MQTT data exchange settings to the client: broker address and port, base topic,
 * authentication type and credentials, client and server certificates as Base64 text with flags
 * that say whether each is present, TLS use, and the current connection state.
 */
namespace Obdenix.HUB.BLL.DTO.Response
{
    public class MqttDataExchangeConfigResponse
    {
        public MqttDataExchangeConfigResponse()
        {

        }
        public bool Enabled { get; set; }
        public string BrokerUrl { get; set; }
        public int Port { get; set; }
        public string BaseTopic { get; set; }
        public string AuthType { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool HasCertificate { get; set; }
        public string CertificateBase64 { get; set; }
        public string CertificatePassword { get; set; }
        public bool HasServerCertificate { get; set; }
        public string ServerCertificateBase64 { get; set; }
        public bool UseTls { get; set; }
        public bool IsConnected { get; set; }
    }
}
