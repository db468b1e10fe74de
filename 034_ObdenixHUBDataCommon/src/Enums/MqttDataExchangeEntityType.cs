/*
 * Two entity kinds: Variable is 0 and the default, List is 1.
 */
namespace Obdenix.HUB.Data.Common.Enums;

public enum MqttDataExchangeEntityType
{
    Variable,
    List
}
