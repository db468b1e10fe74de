namespace Obdenix.ExtensionKit;

/// <summary>
/// One list source of an extension; every call returns a Result that carries errors instead of
/// throwing.
/// </summary>
public interface ICustomList : IExtensionReference
{
    Result<CustomListDefinition> GetDefinition();

    string GetIconString();

    Result<bool> Setup(CustomListData data);

    Result<bool> Cleanup(CustomListData data);

    Result<bool> CheckData(CustomListData data);

    Result<CustomListColumnCollection> GetColumns(CustomListData data);

    Result<CustomListObjectElementCollection> GetItems(CustomListData data);

    Result<CustomListFunctionDefinitionCollection> GetDynamicFunctions(CustomListData data);

    Result<CustomListExecuteReturnContext> ExecuteFunction(CustomListData data, CustomListExecuteParameterContext context);
}
