namespace Obdenix.HUB.BLL.DTO.Response;

/// <summary>
/// Model for group users response
/// </summary>
public class AvailableUserResponse
{
    /// <summary>
    /// Name of the group user
    /// </summary>
    public string Name { get; set; }
    
    /// <summary>
    /// ID of the group uer
    /// </summary>
    public int UserID { get; set; }
}
