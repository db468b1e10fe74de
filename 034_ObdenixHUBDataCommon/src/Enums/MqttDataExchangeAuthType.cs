/*
 * Authentication choices numbered 0 to 3 in order; an unset value is None.
 */
namespace Obdenix.HUB.Data.Common.Enums;

public enum MqttDataExchangeAuthType
{
    None,
    Basic,
    Certificate,
    CertificateBasic
}
