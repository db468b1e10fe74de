/*
 * Action codes with explicit values, so reordering members keeps their numbers.
 */
namespace Obdenix.HUB.Data.Common.Enums;

public enum MqttDataExchangeAction
{
    Update = 0,
    Add = 1,
    Delete =2,
    Clear =3,
    ScriptExecute = 4
}
