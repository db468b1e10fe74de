namespace Obdenix.ExtensionKit;

/// <summary>
/// An object that belongs to an extension; the extension sets itself here.
/// </summary>
public interface IExtensionReference
{
    ExtensionBase Extension { get; set; }
}
