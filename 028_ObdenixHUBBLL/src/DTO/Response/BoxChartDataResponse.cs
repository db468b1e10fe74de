namespace Obdenix.HUB.BLL.DTO.Response;

/// <summary>
/// Chart data response
/// </summary>
public class BoxChartDataResponse
{
    /// <summary>
    /// Time
    /// </summary>
    public string Time { get; set; }
        
    /// <summary>
    /// Cpu
    /// </summary>
    public string CPU { get; set; }
        
    /// <summary>
    /// Memory
    /// </summary>
    public string Memory { get; set; }
        
    /// <summary>
    /// Network Send Internet
    /// </summary>
    public string NetworkSendKbpsInternet { get; set; }
        
    /// <summary>
    /// Network Received Internet
    /// </summary>
    public string NetworkReceivedKbpsInternet { get; set; }
        
    /// <summary>
    /// Network Send WiFi
    /// </summary>
    public string NetworkSendKbpsWiFi { get; set; }
        
    /// <summary>
    /// Network Received WiFi
    /// </summary>
    public string NetworkReceivedKbpsWiFi { get; set; }
        
    /// <summary>
    /// Total memory
    /// </summary>
    public string TotalMemory { get; set; }
}
