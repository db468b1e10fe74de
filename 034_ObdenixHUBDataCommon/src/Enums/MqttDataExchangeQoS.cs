/*
 * Names MQTT's three quality-of-service levels, valued 0 to 2 as in the protocol.
 */
namespace Obdenix.HUB.Data.Common.Enums;

public enum MqttDataExchangeQoS
{
    AtMostOnce,
    AtLeastOnce,
    ExactlyOnce
}
