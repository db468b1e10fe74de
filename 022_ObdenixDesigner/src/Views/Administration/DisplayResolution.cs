namespace Obdenix.Designer.Views.Administration;

/// <summary>
/// Represents a display resolution.
/// </summary>
public class DisplayResolution
{
    /// <summary>
    /// The width in pixel.
    /// </summary>
    public uint Width { get; set; }

    /// <summary>
    /// The height in pixel.
    /// </summary>
    public uint Height { get; set; }

    /// <summary>
    /// the refreshrate in Hz.
    /// </summary>
    public uint RefreshRate { get; set; }
}
