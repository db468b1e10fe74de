/*
 * Identifies the MQTT variable whose binding is to be removed.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttVariables;

public class MqttVariableUnbindRequest
{
	public int mqttVariableId { get; set; }
}
