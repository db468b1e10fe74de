/*
 * Names the settings of the MQTT data exchange: the enable switch, broker address, port, base
 * topic, authentication, client and server certificates, and TLS. Each value is its member name
 * prefixed with MqttDataExchange, so a new entry keeps that pattern to stay distinct from other
 * settings.
 */
namespace Obdenix.HUB.BLL.Core;

/// <summary>
/// Names of the settings that configure the MQTT data exchange.
/// </summary>
public static class MqttDataExchangeSettingNames
{
    public const string Enabled = "MqttDataExchangeEnabled";

    public const string BrokerUrl = "MqttDataExchangeBrokerUrl";
    public const string Port = "MqttDataExchangePort";
    public const string BaseTopic = "MqttDataExchangeBaseTopic";
    public const string AuthType = "MqttDataExchangeAuthType";
    public const string Username = "MqttDataExchangeUsername";
    public const string Password = "MqttDataExchangePassword";

    public const string Certificate = "MqttDataExchangeCertificate";

    public const string CertificatePassword = "MqttDataExchangeCertificatePassword";
    public const string ServerCertificate = "MqttDataExchangeServerCertificate";
    public const string UseTls = "MqttDataExchangeUseTls";
}
