namespace Obdenix.ExtensionKit;

/// <summary>
/// An extension as the extension process sees it: its definition, icon and setup and cleanup.
/// </summary>
public interface IExtension
{
    Result<ExtensionDefinition> GetDefinition();

    string GetIconString();

    Result<bool> Setup();

    Result<bool> Cleanup();
}
