/*
 * Collects the request shapes for shared variable lists: row updates and deletes, list creation,
 * renaming, moving, export and bulk deletion, column layout, sorting, filtering, paging,
 * permissions and data reads. Most requests name a list by its integer id, several through
 * SharedVariableListBaseRequest, which also carries an optional existing group id; the data read
 * and the create, update and delete list requests name it by its string name instead. Properties
 * marked with McpParameter pass it a description string and a boolean, and MaxRows is also bounded
 * by a DataAnnotations Range attribute.
 */
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Obdenix.HUB.Common;


namespace Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;

/// <summary>
/// Record deriving from AddVariableListItemRequest that adds the row id to update; init makes the
/// id settable only while the record is created.
/// </summary>
public record UpdateVariableListItemRequest : AddVariableListItemRequest
{
	[McpParameter("Row ID", true)]
	public int RowId { get; init; }
}

/// <summary>
/// Record naming the list and the integer row id to delete; both values are init-only.
/// </summary>
public record DeleteVariableListItemRequest
{
	[McpParameter("List name", true)]
	public string ListName { get; init; }

	[McpParameter("Row ID", true)]
	public int RowId { get; init; }
}
/// <summary>
/// Deletes several lists in one request, one entry per list.
/// </summary>
public class BulkDeleteVariableListsRequest
{

	public List<BulkDeleteVariableListEntry> Lists { get; set; }
}
/// <summary>
/// One list to delete, given by its id, with an optional existing group id.
/// </summary>
public class BulkDeleteVariableListEntry
{
		public int SharedVariableListID { get; set; }
		public int? ExistingSharedVariableGroupId { get; set; }
}
	/// <summary>
	/// Creates a list group with a name under one user group id.
	/// </summary>
	public class CreateListGroupRequest
	{


		public int UserGroupId { get; set; }
        public string Name { get; set; }

}
/// <summary>
/// Holds the ids of the shared variable lists to export.
/// </summary>
public class ExportSharedVariableListsRequest
{
		public List<int> SharedVariableListIDs { get; set; }

}
/// <summary>
/// Applies a filter, given as a JSON string, to one list by id.
/// </summary>
public class FilterRequest
{
	public int SharedVariableListId { get; set; }
	public string FilterJson { get; set; }


}
/// <summary>
/// Reads the data of one list by name, with optional sort column and order, rows to skip, a row
/// limit and an output format; each property is nullable.
/// </summary>
public class GetVariableListDataRequest
{
    [McpParameter("Name of the shared variable list to retrieve", true)]
    public string? Name { get; set; }

    [McpParameter("Column name to sort by", false)]
    public string? SortColumn { get; set; }

    /// <summary>
    /// No default, so SortOrder is null when left out.
    /// </summary>
    [McpParameter("Sort order: 'asc' or 'desc'", false)]
    public string? SortOrder { get; set; }

    [McpParameter("Number of rows to skip for pagination", false)]
    public int? SkipRows { get; set; }

    /// <summary>
    /// Range checks MaxRows when DataAnnotations validation runs: 1 and 1000 pass, 0 and 1001 fail
    /// with the message given; Range treats null as valid, and an omitted value stays at the
    /// default of 1000.
    /// </summary>
    [Range(1, 1000, ErrorMessage = "The value for MaxRows must be between 1 and 1000.")]
    [McpParameter("Maximum number of rows to return (1-1000)", false)]
    public int? MaxRows { get; set; } = 1000;

    /// <summary>
    /// Defaults to "json" when the caller does not set it.
    /// </summary>
    [McpParameter("Output format: 'json' or 'csv'", false)]
    public string? Format { get; set; } = "json";
}
/// <summary>
/// Asks for variable lists, optionally limited to one user group id.
/// </summary>
public class GetVariableListsRequest
{
	public int? UserGroupId { get; set; }

}
/// <summary>
/// Pairs a hub flow output list id with a user group id.
/// </summary>
public class HubFlowOutputListUserGroupRequest
{
	public int UserGroupId { get; set; }

	public int HubFlowOutputListId { get; set; }

}
/// <summary>
/// Moves lists by id to a target folder id, which may be null, and a user group id, as chosen by
/// Mode.
/// </summary>
public class MoveListToGroupRequest
{
	public List<int> SharedVariableListIDs { get; set; }

	public int? SharedVariableListGroupId { get; set; }
	public int UserGroupId { get; set; }

	/// <summary>
	/// FolderOnly moves the lists to the target folder; ChangeFolderAndGroup also moves them to the
	/// target user group.
	/// </summary>
	public MoveMode Mode { get; set; }
}

/// <summary>
/// FolderOnly is the first member and so has value 0, which means a MoveListToGroupRequest whose
/// Mode is never set holds FolderOnly.
/// </summary>
public enum MoveMode
{
	FolderOnly,
	ChangeFolderAndGroup
}
/// <summary>
/// Targets one column of one list within a user group.
/// </summary>
public class OptimizeColumnLengthRequest
{
	public int UserGroupId { get; set; }

	public int SharedVariableListID { get; set; }

	public string ColumnName { get; set; }
}
/// <summary>
/// New column positions for one list as name and index pairs; Indices starts empty, so it is not
/// null unless set to null.
/// </summary>
public class ReorderColumnsRequest
{
	public int SharedVariableListId { get; set; }

	public List<ReorderColumnParams> Indices { get; set; } = new List<ReorderColumnParams>();

}
public class ReorderColumnParams
{
	public string ColumnName { get; set; }

	public int Index { get; set; }


}
/// <summary>
/// Sets the width of one named column of a list as an int.
/// </summary>
public class ResizeColumnRequest
{
	public int SharedVariableListId { get; set; }

	public string Column { get; set; }

	public int Width { get; set; }

}
/// <summary>
/// Sets how many rows one list shows per page.
/// </summary>
public class RowsPerPageRequest
{
	public int SharedVariableListId { get; set; }

	public int RowsPerPage { get; set; }
}
/// <summary>
/// Base for list requests: an optional list id and an optional existing group id, both null when
/// left out.
/// </summary>
public class SharedVariableListBaseRequest
{
	public int? SharedVariableListID { get; set; }

	public int? ExistingSharedVariableGroupId { get; set; }
}
/// <summary>
/// Addresses one cell of the list given by the inherited id.
/// </summary>
public class SharedVariableListCellUpdateRequest : SharedVariableListBaseRequest
{
	public int RowId { get; set; }

	public string Column { get; set; } //the name of the column to update

	public string JsonValue { get; set; }//the new value (JSON-serialized)
}

/// <summary>
/// Filters list data by a parameter string; Invert is a flag that stays false unless set.
/// </summary>
public class SharedVariableListDataFilterRequest : SharedVariableListBaseRequest
{
	public string FilterParams { get; set; }

	public bool Invert { get; set; }
}

/// <summary>
/// Saves list data as one JSON string, along with the ids of the rows to delete.
/// </summary>
public class SharedVariableListDataSaveRequest : SharedVariableListBaseRequest
{
	public string JSONData { get; set; }

	public int[] DeletedRowIDs { get; set; }
}
/// <summary>
/// Asks for one page of list data by index and size, with the filter parameters as a string.
/// </summary>
public class SharedVariableListGetDataRequest : SharedVariableListBaseRequest
{

	public int PageIndex { get; set; }

	public int PageSize { get; set; }

	public string FilterParams { get; set; }
}

/// <summary>
/// List metadata whose flags, rows per page, sort settings and filter JSON have internal setters,
/// so only code in this assembly sets them, and Newtonsoft.Json or System.Text.Json with default
/// settings leave them at their defaults; Columns and the list id stay public.
/// </summary>
public class SharedVariableListMetaDataRequest
{
	public bool CanAddRows { get; internal set; }
	public bool CanDeleteRows { get; internal set; }
	public bool CanModifyStructure { get; internal set; }
	public bool CanClear { get; internal set; }
	/// <summary>
	/// Reuses the response type for column metadata and starts as an empty list.
	/// </summary>
	public List<SharedVariableListColumnMetaDataResponse> Columns { get; set; } = new List<SharedVariableListColumnMetaDataResponse>();
	public int? RowsPerPage { get; internal set; }
	public string SortColumn { get; internal set; }
	public bool SortAscending { get; internal set; }
	public string FilterJson { get; internal set; }

	public int SharedVariableListId { get; set; }



}
/// <summary>
/// Permissions of one list for one user group: adding and deleting rows, changing structure,
/// clearing, plus per-column permissions in a response type.
/// </summary>
public class SharedVariableListPermissionsRequest
{
	public int SharedVariableListID { get; set; }

	public string Name { get; set; }
	public bool CanDeleteRows { get; set; }
	public bool CanAddRows { get; set; }
	public bool CanModifyStructure { get; set; }
	public bool CanClear { get; set; }
	public List<SharedVariableListColumnPermissionsResponse> ColumnPermissions { get; set; } = new List<SharedVariableListColumnPermissionsResponse>();

	public int UserGroupId { get; set; }

}
/// <summary>
/// Saves list properties on top of the inherited list id: name, description, columns, optional
/// folder id and user group id, and MQTT data exchange settings.
/// </summary>
public class SharedVariableListPropertiesSaveRequest : SharedVariableListBaseRequest
{
	public string Name { get; set; }

	public string Description { get; set; }

	public List<SharedVariableListPropertiesColumnSaveRequest> Columns { get; set; }

	public int? SharedVariableListGroupId { get; set; }
	public int? UserGroupId { get; set; }
        public MqttDataExchangeListConfigParam MqttDataExchangeConfig { get; set; }
    }

    /// <summary>
    /// MQTT settings for a list with the same four fields as MqttDataExchangeVariableConfigParam:
    /// enabled, topic, QoS and retain.
    /// </summary>
    public class MqttDataExchangeListConfigParam
    {
        public bool Enabled { get; set; }
        public string Topic { get; set; }
        public int QoS { get; set; }
        public bool Retain { get; set; }
    }
/// <summary>
/// One column to save: name and original name, type as a string, optional max length, a default
/// value and a ColumnValidation.
/// </summary>
public class SharedVariableListPropertiesColumnSaveRequest
{
	public string Name { get; set; }
	public string OriginalName { get; set; }
	public string Type { get; set; }
	public int? MaxLength { get; set; }

	/// <summary>
	/// Typed object, so its runtime type depends on the deserializer, for example a JToken with
	/// Newtonsoft.Json or a JsonElement with System.Text.Json.
	/// </summary>
	public object DefaultValue { get; set; }

	public ColumnValidation Validation { get; set; }

}
/// <summary>
/// Pairs one list id with a user group id.
/// </summary>
public class SharedVariableListUserGroupRequest
{
	public int UserGroupId { get; set; }

	public int SharedVariableListID { get; set; }
}
/// <summary>
/// Sort settings for one column; SortOrder is an int kept apart from the boolean SortAscending
/// direction.
/// </summary>
public class SortColumnRequest
{
	public int SharedVariableListId { get; set; }

	public string SortColumn { get; set; }

	public bool SortAscending { get; set; }

	public int SortOrder { get; set; }

}
/// <summary>
/// Sorts a list by several columns, each given as a SortColumnRequest; the list starts empty.
/// </summary>
public class SortRequest
{
	public int SharedVariableListId { get; set; }

	public List<SortColumnRequest> ColumnParams { get; set; } = new List<SortColumnRequest>();
}
public class UserGroupRequest
{
	public int UserGroupId { get; set; }

}

/// <summary>
/// Creates a list by name with a description and column definitions.
/// </summary>
public class CreateVariableListRequest
{
    public string Name { get; set; }
    public string Description { get; set; }
    public List<SharedVariableListPropertiesColumnSaveRequest> Columns { get; set; }
}

/// <summary>
/// Updates the list given by Name, with NewName, description and columns.
/// </summary>
public class UpdateVariableListRequest
{
    public string Name { get; set; }
    public string NewName { get; set; }
    public string Description { get; set; }
    public List<SharedVariableListPropertiesColumnSaveRequest> Columns { get; set; }
}

/// <summary>
/// Deletes the list given by its name.
/// </summary>
public class DeleteVariableListRequest
{
    public string Name { get; set; }
}
