/*
 * Request to connect box BoxID to a Wi-Fi network, given its SSID and password.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxConnectWiFiRequest : BoxBaseRequest
{
    public string SSID { get; set; }

    public string Password { get; set; }
}
