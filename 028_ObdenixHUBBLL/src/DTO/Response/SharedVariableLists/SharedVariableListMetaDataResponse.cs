/*
 * Response DTOs for shared variable lists: a list-page result that holds groups, lists and an MQTT
 * base topic, and column metadata whose Validation holds a ColumnValidation. That ColumnValidation
 * has four rule objects next to a type tag. BulkListOperationOutcome reports one result per list
 * ID for a batch operation.
 */
using Obdenix.HUB.Data.Models;
using System.Text.Json.Serialization;

namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;

public class BulkListOperationOutcome
{
    public int SharedVariableListID { get; set; }
    public bool Success { get; set; }
    public string Error { get; set; }
}

public class GetVariableListsResponse
{
    /// <summary>
    /// Both lists start empty, so they serialize as [] rather than null when nothing is added.
    /// </summary>
    public List<SharedVariableListGroupResponse> ListGroups { get; set; } = [];
    public List<SharedVariableListResponse> VariableLists { get; set; } = [];
    public string MqttDataExchangeBaseTopic { get; set; }
}

public class SharedVariableListColumnMetaDataResponse
{
    public string Name { get; set; }
    public string DataType { get; set; }
    public int? MaxLength { get; set; }
    public int Width { get; set; }
    public bool IsReadOnly { get; set; }
    public bool IsVisible { get; set; }
    public int DisplayIndex { get; set; }
    public bool SortDirection { get; set; }
    public int SortOrder { get; set; }
    /// <summary>
    /// Declared as object, so System.Text.Json writes it using the runtime type of the value that
    /// was assigned.
    /// </summary>
    public object DefaultValue { get; set; }
    public ColumnValidation Validation { get; set; }
}

public class ListValidation
{
    public List<string> Items { get; set; }
    public bool AllowEmptyValues { get; set; }
}

public class NumberValidation
{
    /// <summary>
    /// All three bounds are nullable, so a client can leave out any of them.
    /// </summary>
    public double? MinValue { get; set; }
    public double? MaxValue { get; set; }
    public double? TickSize { get; set; }
}

public class RegexValidation
{
    public string RegexString { get; set; }
    public string ErrorMessage { get; set; }
}

/// <summary>
/// Validierung gegen die Werte einer anderen Variablenliste (HUB-Listen-Referenz).
/// </summary>
public class HubListValidation
{
    public int? ValidationListId { get; set; }
    public string ValidationListColumnName { get; set; }
    public bool AllowEmptyValues { get; set; }
    public List<string> Items { get; set; }
}


public class ColumnValidation
{
    /// <summary>
    /// With this converter the enum is read and written as its member name instead of its integer
    /// value.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ColumnValidationType ValidationType { get; set; }
    public RegexValidation RegexValidation { get; set; }
    public NumberValidation NumberValidation { get; set; }
    public ListValidation ListValidation { get; set; }
    public HubListValidation HubListValidation { get; set; }
}

public class SharedVariableListColumnPermissionsResponse
{
    public string Name { get; set; }

    public string DataType { get; set; }

    public bool IsReadOnly { get; set; }

    public int? MaxLength { get; set; }
}
