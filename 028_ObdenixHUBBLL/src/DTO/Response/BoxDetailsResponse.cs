namespace Obdenix.HUB.BLL.DTO.Response;

/// <summary>
/// Model for the box details response
/// </summary>
public class BoxDetailsResponse
{
    /// <summary>
    /// ID of the box
    /// </summary>
    public int BoxID { get; set; }
    
    /// <summary>
    /// Name of the box
    /// </summary>
    public string Name { get; set; }
    
    /// <summary>
    /// User name of the box
    /// </summary>
    public string Username { get; set; }
    
    /// <summary>
    /// IP address of the box
    /// </summary>
    public string IPAddress { get; set; }
    
    /// <summary>
    /// Runtime version of the box
    /// </summary>
    public string RuntimeVersion { get; set; }
    
    /// <summary>
    /// State of the box
    /// </summary>
    public string State { get; set; }
    
    /// <summary>
    /// Default Id of the box
    /// </summary>
    public string DefaultID { get; set; }

    /// <summary>
    /// Runtime version available to update
    /// </summary>
    public string AvailableVersionToUpdate { get; internal set; }
    
    /// <summary>
    /// Runtime branch of the box
    /// </summary>
    public string RuntimeBranch { get; set; }
    
    /// <summary>
    /// Available runtime branch of the box
    /// </summary>
    public string AvailableBranch { get; set; }
    
    /// <summary>
    /// True if the box is updating
    /// </summary>
    public bool IsBoxUpdatingInProcess { get; set; }
    
    /// <summary>
    /// True if the box update is required
    /// </summary>
    public bool IsBoxUpdateRequired { get; set; }
    
    /// <summary>
    /// True if the update file is downloading
    /// </summary>
    public bool IsDownloadingUpdateFile { get; set; }
    
    /// <summary>
    /// Name of the box group
    /// </summary>
    public string BoxGroupName { get; set; }
    
    /// <summary>
    /// Role of the box
    /// </summary>
    public BoxRoleResponse Role { get; set; }
    
    /// <summary>
    /// ID of the box group
    /// </summary>
    public int BoxGroupID { get; set; }

    /// <summary>
    /// Visualization of the box
    /// </summary>
    public VisualizationResponse Visualization { get; set; }

    /// <summary>
    /// True if box has trusted HUB inside his certificate store
    /// </summary>
    public bool IsHubAuthTrusted { get; set; }
    
    /// <summary>
    /// Box cpu time difference with hub in minutes
    /// </summary>
    public string? Time { get; set; }
}

/// <summary>
/// Visual layout of a box: its display entries and an image.
/// </summary>
public class VisualizationResponse
{
    /// <summary>
    /// List of obdenixs of box
    /// </summary>
    public List<ObdenixVisualizationItemResponse> Obdenixs { get; set; }
        
    /// <summary>
    /// Image of box
    /// </summary>
    public string Image { get; set; }
}
