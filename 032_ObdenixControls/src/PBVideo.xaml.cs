using System.Windows;
using Obdenix.Controls.Attributes;

namespace Obdenix.Controls;

/// <summary>
///     Represents a value changed event handler.
/// </summary>
/// <param name="sender">The sender.</param>
/// <param name="e">The event information.</param>
public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

/// <summary>
/// Defines the available video source types for <see cref="PBVideo"/>.
/// </summary>
public enum VideoSourceTypes
{
    /// <summary>
    /// Values are implicit from 0 in declared order; inserting a member shifts later stored values.
    /// </summary>
    [DescriptionExtended(null, "_General_File")]
    File, 
    [DescriptionExtended(null, "_General_Stream")]
    Stream,
    [DescriptionExtended(null, "_General_CaptureDevice")]
    CaptureDevice,
    [DescriptionExtended(null, "_General_Media")]
    MediaUri
}

/// <summary>
/// Defines the connection types for capture devices.
/// </summary>
public enum VideoSourceCaptureDeviceConnectionTypes
{
    /// <summary>
    /// The keys use two prefixes, _General_ and FileSourceType_.
    /// </summary>
    [DescriptionExtended(null, "_General_ObdenixHub")]
    ObdenixHub, 
    [DescriptionExtended(null, "FileSourceType_OneDrive")]
    OneDrive, 
    [DescriptionExtended(null, "FileSourceType_SharePoint")]
    SharePoint, 
    [DescriptionExtended(null, "_General_Email")]
    Email,
}
/// <summary>
/// Defines common resolution presets used for video sources and simulations.
/// </summary>
public enum VideoSourceResolution
{
    /// <summary>
    /// The size in each name is only text; code needing pixel sizes has to map each member itself.
    /// </summary>
    QQVGA_160x120,
    QVGA_320x240,
    VGA_640x480,
    SVGA_800x600,
    XGA_1024x768,
    HD_1280x720,
    FullHD_1920x1080,
    QHD_2560x1440,
    UHD_3840x2160
}
