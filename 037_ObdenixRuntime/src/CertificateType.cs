/*
 * Enumerates certificate kinds for MQTT, OPC UA, the local machine and visualization, plus All and
 * Unknown.
 */
namespace Obdenix.Runtime
{
    public enum CertificateType
    {
        All,
        MQTT,
        OPCUA,
        LocalMachine,
        VisualizationCertificate,
        Unknown
    }
}
