/*
 * Selects MQTT variables by shared variable list id or hub flow output list id, both optional.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttVariables;

public class MqttVariableGetByListBindingRequest
{
	public int? sharedVariableListId { get; set; }
	public int? hubFlowOutputListId { get; set; }
}
