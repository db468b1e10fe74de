namespace Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;

using System.Collections.Generic;
using Obdenix.HUB.Common;

/// <summary>
/// Represents a request to add a new item (row) to a shared variable list.
/// </summary>
public record AddVariableListItemRequest
{
    /// <summary>
    /// Name of the shared variable list to add an item to.
    /// </summary>
    [McpParameter("Name of the shared variable list to add an item to", true)]
    public string ListName { get; init; }

    /// <summary>
    /// Data to add to the shared variable list, for example:
    /// { "ColumnName1": "ColumnValue1", "ColumnName2": "ColumnValue2" }.
    /// </summary>
    [McpParameter("Data to add to the shared variable list, for example: { \"ColumnName1\": \"ColumnValue1\", \"ColumnName2\": \"ColumnValue2\" }", true)]
    public Dictionary<string, object> Data { get; init; }
}
