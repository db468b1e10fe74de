/*
 * Identifies the MQTT variable to delete by its integer id.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttVariables;

public class MqttVariableDeleteRequest
{
    public int MqttVariableId { get; set; }
}
