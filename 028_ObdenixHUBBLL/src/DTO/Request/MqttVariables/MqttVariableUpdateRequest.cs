/*
 * Sets a new value, given as a string, for one MQTT variable by id.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttVariables;

public class MqttVariableUpdateRequest
{
	public int MqttVariableId { get; set; }
	public string Value { get; set; }
}
