using System.Collections.Generic;

namespace Obdenix.Designer.Views.Administration;

/// <summary>
/// Represents a display resolution response from the box
/// </summary>
public class DisplayResolutionResponse
{
    /// <summary>
    /// display resolution
    /// </summary>
    public DisplayResolution? PrimaryResolution { get; set; }

    /// <summary>
    /// The supported resolutions
    /// </summary>
    public List<DisplayResolution>? SupportedResolutions { get; set; }
}
