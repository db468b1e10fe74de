/*
 * Reports only whether the MQTT data exchange is connected.
 */
namespace Obdenix.HUB.BLL.DTO.Response
{
    public class MqttDataExchangeStatusResponse
    {
        public MqttDataExchangeStatusResponse()
        {

        }

        public bool IsConnected { get; set; }
    }
}
