using Obdenix.Controls.Attributes;

namespace Obdenix.Controls;

/// <summary>
/// Specifies the source type of a PDF.
/// Can be a file or base64.
/// </summary>
public enum PdfSourceTypes
{
    /// <summary>
    /// Shares the resource key with the image source's Resource entry.
    /// </summary>
    [DescriptionExtended(null, "_General_Resource")]
    Resource,
    [DescriptionExtended(null, "_General_Base64Document")]
    Base64
}
