namespace Obdenix.HUB.BLL.DTO.Response;

/// <summary>
/// Models a box add response.
/// </summary>
public class BoxAddResponse
{
    /// <summary>
    /// True if the box does not use a unique password.
    /// </summary>
    public bool SetBoxDefaultUserPass { get; set; }
    
    /// <summary>
    /// True if the box is not initialized.
    /// </summary>
    public bool BoxIsNotInitialized { get; set; }
    
    /// <summary>
    /// The default user name of the box.
    /// </summary>
    public string BoxDefaultUserName { get; set; }
    
    /// <summary>
    /// The license of the box.
    /// </summary>
    public string License { get; set; }
    
    /// <summary>
    /// The id of the box.
    /// </summary>
    public string BoxId { get; set; }
    
    /// <summary>
    /// The hardware key of the box.
    /// </summary>
    public string HardwareKey { get; set; }
    
    /// <summary>
    /// The database id of the box.
    /// </summary>
    public int BoxDbId { get; set; }
}
