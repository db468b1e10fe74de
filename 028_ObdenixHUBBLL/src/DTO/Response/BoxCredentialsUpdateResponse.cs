namespace Obdenix.HUB.BLL.DTO.Response;

/// <summary>
/// Box credentials update response.
/// </summary>
public class BoxCredentialsUpdateResponse
{
    /// <summary>
    /// Gets or sets a value indicating whether the box credentials are verified.
    /// </summary>
    public bool Verified { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the box credentials are rejected.
    /// </summary>
    public bool Rejected { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the box credentials are unreachable.
    /// </summary>
    public bool Unreachable { get; set; }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    public string Message { get; set; }
}
