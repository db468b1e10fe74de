namespace Obdenix.ExtensionKit;

/// <summary>
/// Live data from an extension to its host: the element names the host asked for, and pushes of
/// row changes to a named list.
/// </summary>
public interface IDataService
{
    string[] ElementNames { get; set; }

    void Push(string listName, CustomListDataServicePushInfo info);
}
