/*
 * Sets the MQTT topic, QoS level and retain flag for one MQTT variable, given by id.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttDataExchange
{
	public class MqttDataExchangeVariableConfigRequest
	{
		public int MqttVariableId { get; set; }

		public string Topic { get; set; }
		public int QoS { get; set; }
		public bool Retain { get; set; }
	}
}
