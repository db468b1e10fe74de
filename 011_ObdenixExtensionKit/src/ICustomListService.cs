namespace Obdenix.ExtensionKit;

/// <summary>
/// The lists an extension offers, found by their definition ID.
/// </summary>
public interface ICustomListService
{
    Result<CustomListDefinitionCollection> GetCustomListDefinitions();

    Result<ICustomList> GetCustomList(string id);
}
