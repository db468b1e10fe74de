/*
 * Sets the MQTT topic, QoS level and retain flag for one shared variable list, given by id.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttDataExchange
{
    public class MqttDataExchangeListConfigRequest
    {
        public int SharedVariableListId { get; set; }

        public string Topic { get; set; }
        public int QoS { get; set; }
        public bool Retain { get; set; }
    }
}
