/*
 * Binds an MQTT variable to one row key and column of a list, with both possible list ids optional
 * and a value string.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttVariables
{
	public class MqttVariableBindRequest
	{
		public int mqttVariableId { get; set; }
		public int? variableListId { get; set; }
		public int? hubFlowListId { get; set; }
		public long rowKey { get; set; }
		public string columnName { get; set; }
		public string value { get; set; }
	}
}
