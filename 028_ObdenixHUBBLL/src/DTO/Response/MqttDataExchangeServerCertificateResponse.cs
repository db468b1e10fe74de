/*
 * Describes a pending MQTT server certificate: its subject, issuer, thumbprint, validity bounds as
 * strings and Base64 content. HasPendingCertificate says whether there is such a certificate.
 */
namespace Obdenix.HUB.BLL.DTO.Response
{
    public class MqttDataExchangeServerCertificateResponse
    {
        public MqttDataExchangeServerCertificateResponse()
        {

        }
        public bool HasPendingCertificate { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public string Thumbprint { get; set; }
        public string NotBefore { get; set; }
        public string NotAfter { get; set; }
        public string Base64 { get; set; }
    }
}
