namespace Obdenix.HUB.BLL.DTO.Response;

/// <summary>
/// Box connection response
/// </summary>
public class BoxConnnectionResponse
{
    /// <summary>
    /// List of box connection data response item
    /// </summary>
    public List<BoxConnnectionItemResponse> Connections { get; set; }
}

/// <summary>
/// Box connection data response item
/// </summary>
public class BoxConnnectionItemResponse
{
    /// <summary>
    /// Update status
    /// </summary>
    public string UpdateStatus { get; set; }
    
    /// <summary>
    /// ID
    /// </summary>
    public string ID { get; set; }
    
    /// <summary>
    /// Name
    /// </summary>
    public string Name { get; set; }
    
    /// <summary>
    /// Description
    /// </summary>
    public string Description { get; set; }
    
    /// <summary>
    /// Type
    /// </summary>
    public string Type { get; set; }
    
    /// <summary>
    /// Physical address
    /// </summary>
    public string PhysicalAddress { get; set; }
    
    /// <summary>
    /// IP address
    /// </summary>
    public string IPAddress { get; set; }
    
    /// <summary>
    /// Subnet mask
    /// </summary>
    public string SubnetMask { get; set; }
    
    /// <summary>
    /// Gateway address
    /// </summary>
    public string GatewayAddress { get; set; }
    
    /// <summary>
    /// Preferred DNS address
    /// </summary>
    public string PreferredDnsAddress { get; set; }
    
    /// <summary>
    /// Alternate DNS address
    /// </summary>
    public string AlternateDnsAddress { get; set; }
}
