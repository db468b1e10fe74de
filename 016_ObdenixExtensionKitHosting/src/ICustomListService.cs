/*
 * Declares the contracts for custom lists: a service proxy lists every custom list or looks one up
 * by string ID, and each list proxy exposes its icon and definition plus asynchronous operations
 * that all receive the same CustomListData.
 */
namespace Obdenix.ExtensionKit.Hosting;

public interface ICustomListProxy
{
    public string IconString { get; }
    
    public CustomListDefinition Definition { get; }

    /// <summary>
    /// Setup, cleanup and the data check each report their outcome only as a boolean.
    /// </summary>
    public Task<bool> SetupAsync(CustomListData data);

    public Task<bool> CleanupAsync(CustomListData data);

    public Task<bool> CheckDataAsync(CustomListData data);

    public Task<CustomListColumnCollection> GetColumnsAsync(CustomListData data);

    public Task<CustomListObjectElementCollection> GetItemsAsync(CustomListData data);

    public Task<CustomListFunctionDefinitionCollection> GetDynamicFunctionsAsync(CustomListData data);

    public Task<CustomListExecuteReturnContext> ExecuteFunctionAsync(CustomListData data, CustomListExecuteParameterContext context);
}

public interface ICustomListServiceProxy
{
    CustomListProxyCollection GetCustomLists();

    CustomListProxy GetCustomList(string id);
}
