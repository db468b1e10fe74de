/*
 * Selects MQTT variables by their data type string.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttVariables;

public class MqttVariableGetByTypeRequest
{
	public string dataType { get; set; }
}
