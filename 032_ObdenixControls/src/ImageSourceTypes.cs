using Obdenix.Controls.Attributes;

namespace Obdenix.Controls;

/// <summary>
/// Specifies the source type of an image.
/// Can be a resource or base64.
/// </summary>
public enum ImageSourceTypes
{
    /// <summary>
    /// Values are implicit: Resource is 0 and Base64 is 1.
    /// </summary>
    [DescriptionExtended(null, "_General_Resource")]
    Resource,
    [DescriptionExtended(null, "_General_Base64Image")]
    Base64
}
