/*
 * Holds MQTT data exchange settings: on/off state, broker address and port, base topic, auth type
 * with username and password or client certificate and its password, server certificate or a flag
 * to remove it, and TLS use.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttDataExchange;

public class MqttDataExchangeConfigRequest
{
    public bool Enabled { get; set; }
    public string BrokerUrl { get; set; }
	public int Port { get; set; }
    public string BaseTopic { get; set; }
    public string AuthType { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string Certificate { get; set; }
    public string CertificatePassword { get; set; }
    public string ServerCertificate { get; set; }
    public bool RemoveServerCertificate { get; set; }
    public bool UseTls { get; set; }
}
