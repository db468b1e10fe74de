/*
 * Assembles display metadata for a shared variable list by combining the group's permissions, the
 * session user's saved table and column settings, the list schema and stored column validation
 * rules into one response. Companion queries return column names, basic info about a list that a
 * group's validations point at, and per-list permissions for the session user. The helpers keep
 * MQTT variables bound to list cells in step with data changes: they publish new cell values to
 * bound variables and unbind variables whose rows were deleted or whose list was cleared. All of
 * this goes through the shared `_obdenixDatabase` context, the session user ID and the MQTT server
 * settings, and unbinding is followed by `SaveChangesAsync`.
 */
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.Common;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.BLL.Services;

public partial class SharedVariableListService : ISharedVariableListService
{
    /// <summary>
    /// Builds the response in three stages: the ID column first, then one entry per column in the
    /// permission result, then a sort by display index. Columns that have no entry in
    /// `ColumnPermissions` do not appear, even if they exist in the schema. There is no try/catch,
    /// so repository or parsing exceptions reach the caller.
    /// </summary>
    public async Task<ResponseResult<SharedVariableListMetaDataResponse>> GetListMetaDataAsync(int sharedVariableListID, int userGroupId)
    {
        var permissions = await GetVariableListPermissionsAsync(sharedVariableListID, userGroupId, true);
        var userSettings = await _obdenixDatabase.SharedVariableListRepository.GetVariableListUserSettingsAsync(sharedVariableListID, _session.UserID);
        var columnUserSettings = await _obdenixDatabase.SharedVariableListRepository.GetVariableListColumnUserSettingsAsync(sharedVariableListID, _session.UserID);
        var listSchemaData = await _obdenixDatabase.SharedVariableListRepository.GetVariableListSchemaDataAsync(sharedVariableListID);
        var columnValidations = await _obdenixDatabase.SharedVariableListColumnValidationRepository
            .FindAsync(v => v.SharedVariableListId == sharedVariableListID);

        // `RowsPerPage` falls back to 10 when the user has no saved settings or saved no value.
        var result = new SharedVariableListMetaDataResponse
        {
            SharedVariableListId = sharedVariableListID,
            RowsPerPage = userSettings?.RowsPerPage ?? 10,
            FilterJson = userSettings?.FilterJson,
            CanAddRows = permissions.Data.CanAddRows,
            CanDeleteRows = permissions.Data.CanDeleteRows,
            CanClear = permissions.Data.CanClear,
            CanModifyStructure = permissions.Data.CanModifyStructure
        };

        // A saved value of zero or less is unusable for paging, so it is replaced with 12. For
        // example, a stored 0 becomes 12, while a missing setting stays at 10.
        if (result.RowsPerPage <= 0)
        {
            result.RowsPerPage = 12;
        }

        // Add ID column
        var idColumnSettings = columnUserSettings.FirstOrDefault(x => x.ColumnName == "ID");
        // The ID column is always added as a read-only Number column, whatever the permissions
        // say. A value of -1 for width, display index or sort order means no setting was saved.
        result.Columns.Add(new SharedVariableListColumnMetaDataResponse
        {
            Name = "ID",
            DataType = SharedVariableListColumnTypeEnum.Number.ToString(),
            IsReadOnly = true,
            Width = idColumnSettings?.Width ?? -1,
            DisplayIndex = idColumnSettings?.DisplayIndex ?? -1,
            IsVisible = idColumnSettings?.Visible ?? true,
            SortOrder = idColumnSettings?.SortOrder ?? -1,
            SortDirection = idColumnSettings?.SortDirection ?? false,
            DefaultValue = null
        });

        // Add other columns
        foreach (var columnPermissions in permissions.Data.ColumnPermissions)
        {
            // User settings are matched to the column by exact, case-sensitive name equality.
            var columnUserSetting = columnUserSettings.FirstOrDefault(x => x.ColumnName == columnPermissions.Name);
            // `MaxLength` and `DefaultValue` come from the schema row with the same name. Both are
            // null when the schema has no such column.
            var columnMetaData = new SharedVariableListColumnMetaDataResponse
            {
                Name = columnPermissions.Name,
                DataType = columnPermissions.DataType,
                MaxLength = listSchemaData.FirstOrDefault(x => x.Name == columnPermissions.Name)?.MaxLength,
                IsReadOnly = columnPermissions.IsReadOnly,
                Width = columnUserSetting?.Width ?? -1,
                DisplayIndex = columnUserSetting?.DisplayIndex ?? -1,
                IsVisible = columnUserSetting?.Visible ?? true,
                SortOrder = columnUserSetting?.SortOrder ?? -1,
                SortDirection = columnUserSetting?.SortDirection ?? false,
                DefaultValue = listSchemaData.FirstOrDefault(x => x.Name == columnPermissions.Name)?.DefaultValue
            };

            //Get the validation
            var columnValidation = columnValidations.FirstOrDefault(v => v.ColumnName == columnPermissions.Name);
            if (columnValidation != null)
            {
                columnMetaData.Validation = new ColumnValidation();
                // The stored type name is parsed case-insensitively, so "regex" and "Regex" both
                // work. An unrecognised name makes `Enum.Parse` throw, and that exception escapes
                // the whole method.
                columnMetaData.Validation.ValidationType = (ColumnValidationType)Enum.Parse(typeof(ColumnValidationType), columnValidation.ValidationType, true);

                // Each validation type deserializes the JSON in `ValidationValue` into its own
                // property. `None` leaves only `ValidationType` set.
                switch (columnMetaData.Validation.ValidationType)
                {
                    case ColumnValidationType.None:
                        break;
                    case ColumnValidationType.Regex:
                        columnMetaData.Validation.RegexValidation = JsonConvert.DeserializeObject<RegexValidation>(columnValidation.ValidationValue);
                        break;
                    case ColumnValidationType.Number:
                        columnMetaData.Validation.NumberValidation = JsonConvert.DeserializeObject<NumberValidation>(columnValidation.ValidationValue);
                        break;
                    case ColumnValidationType.List:
                        columnMetaData.Validation.ListValidation = JsonConvert.DeserializeObject<ListValidation>(columnValidation.ValidationValue);
                        break;
                    case ColumnValidationType.HubList:
                        // For HubList, empty or whitespace JSON is allowed and gives
                        // `AllowEmptyValues` = false. The source list ID and column name are read
                        // from the validation record itself, not from the JSON. The allowed items
                        // are loaded with a separate query for each such column.
                        var hubListValidation = string.IsNullOrWhiteSpace(columnValidation.ValidationValue)
                            ? null
                            : JsonConvert.DeserializeObject<HubListValidation>(columnValidation.ValidationValue);
                        columnMetaData.Validation.HubListValidation = new HubListValidation
                        {
                            ValidationListId = columnValidation.ValidationListId,
                            ValidationListColumnName = columnValidation.ValidationListColumnName,
                            AllowEmptyValues = hubListValidation?.AllowEmptyValues ?? false,
                            Items = await LoadHubListValidationItemsAsync(columnValidation.ValidationListId, columnValidation.ValidationListColumnName)
                        };
                        break;
                    default:
                        // Reached only by enum values that have no case above, such as values
                        // added to `ColumnValidationType` later.
                        throw new ArgumentOutOfRangeException();
                }
            }

            result.Columns.Add(columnMetaData);
        }

        // Columns without a saved display index (-1) sort ahead of those with one. For example,
        // indexes -1 (ID), 2 and 0 produce the order ID, then 0, then 2. `List.Sort` is not
        // stable, so columns with equal indexes may come out in any order.
        result.Columns.Sort((a, b) => a.DisplayIndex.CompareTo(b.DisplayIndex));

        // The assembled metadata is wrapped in the three-argument form that this file uses for
        // every successful result.
        return new ResponseResult<SharedVariableListMetaDataResponse>(null, null, result);
    }

    /// <summary>
    /// Returns an empty list, rather than failing, when the source list ID or column name is
    /// missing or the source list no longer exists. Otherwise it fetches the column's distinct
    /// values by looking up the source list's name, not its ID.
    /// </summary>
    private async Task<List<string>> LoadHubListValidationItemsAsync(int? validationListId, string columnName)
    {
        if (!validationListId.HasValue || string.IsNullOrWhiteSpace(columnName))
        {
            return new List<string>();
        }

        var sourceList = await _obdenixDatabase.SharedVariableListRepository.GetSharedVariableListAsync(validationListId.Value);
        if (sourceList == null)
        {
            return new List<string>();
        }

        return await _obdenixDatabase.SharedVariableListRepository.GetDistinctColumnValuesAsync(sourceList.Name, columnName);
    }

    /// <summary>
    /// Only members of the user group get an answer. The ID column is left out of the names, and
    /// any exception is logged and returned as the error message.
    /// </summary>
    public async Task<ResponseResult<List<string>>> GetSharedVariableListColumnNamesAsync(int sharedVariableListId, int userGroupId)
    {
        try
        {
            var hasAccess = await _obdenixDatabase.UserGroupUserRepository.IsUserInGroup(userGroupId, _session.UserID);
            if (!hasAccess)
            {
                return new ResponseResult<List<string>>("User does not have access to this user group.");
            }

            var schemaData = await _obdenixDatabase.SharedVariableListRepository.GetVariableListSchemaDataAsync(sharedVariableListId);
            // The ID exclusion ignores case, so columns named "id" or "Id" are also dropped here.
            // `GetListMetaDataAsync` matches only the exact name "ID".
            var columnNames = schemaData
                .Where(c => !string.Equals(c.Name, "ID", StringComparison.OrdinalIgnoreCase))
                .Select(c => c.Name)
                .ToList();

            return new ResponseResult<List<string>>(null, null, columnNames);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<List<string>>(ex.Message);
        }
    }

    /// <summary>
    /// Access to the requested list is granted indirectly. The session user must belong to the
    /// group, and some column validation of a list shared with that group must name this list as
    /// its `ValidationListId`. The validation type does not matter for this check. Membership,
    /// reference and existence are checked in that order, and each failure returns its own message.
    /// </summary>
    public async Task<ResponseResult<SharedVariableListInfoResponse>> GetListInfoByIdAsync(int sharedVariableListId, int userGroupId)
    {
        try
        {
            var hasAccess = await _obdenixDatabase.UserGroupUserRepository.IsUserInGroup(userGroupId, _session.UserID);
            if (!hasAccess)
            {
                return new ResponseResult<SharedVariableListInfoResponse>("User does not have access to this user group.");
            }

            //Check whether any column of a list in this user group references sharedVariableListId.
            var referenced = await _obdenixDatabase.SharedVariableListColumnValidationRepository.AnyAsync(v =>
                v.ValidationListId == sharedVariableListId &&
                v.SharedVariableList.UserGroupSharedVariableLists.Any(u => u.UserGroupId == userGroupId));

            if (!referenced)
            {
                return new ResponseResult<SharedVariableListInfoResponse>("No list in this user group references the requested list.");
            }

            var sourceList = await _obdenixDatabase.SharedVariableListRepository.GetSharedVariableListAsync(sharedVariableListId);
            if (sourceList == null)
            {
                return new ResponseResult<SharedVariableListInfoResponse>("List not found.");
            }

            return new ResponseResult<SharedVariableListInfoResponse>(null, null, new SharedVariableListInfoResponse
            {
                SharedVariableListID = sourceList.SharedVariableListId,
                Name = sourceList.Name
            });
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<SharedVariableListInfoResponse>(ex.Message);
        }
    }

    /// <summary>
    /// The lists come from the session user, while the permissions come from the given group. Lists
    /// are ordered by name, and a list with no permission row for the group gets every flag set to
    /// true. Nothing here checks that the user belongs to `userGroupId`.
    /// </summary>
    public async Task<ResponseResult<List<SharedVariableListPermissionsResponse>>> GetListsPermissionsAsync(int userGroupId)
    {
        //Get all user's lists
        var userLists = await _obdenixDatabase.SharedVariableListRepository.GetUserSharedVariableListsAsync(_session.UserID);
        //sort alphabatetically
        var lists = userLists.OrderBy(x => x.Name).ToList();
        
        //Get permissions from user group
        var permissions = await _obdenixDatabase.SharedVariableListRepository.GetVariableListPermissionsByUserGroupAsync(userGroupId);

        //Map permissions globally
        var result = new List<SharedVariableListPermissionsResponse>();
        foreach (var list in lists)
        {
            // If the group holds several permission rows for the same list, the first one returned
            // wins.
            var permission = permissions.FirstOrDefault(x => x.UserGroupSharedVariableList.SharedVariableListId == list.SharedVariableListId);
            var listPermission = new SharedVariableListPermissionsResponse
            {
                SharedVariableListID = list.SharedVariableListId,
                CanAddRows = permission?.CanAddRows ?? true,
                CanDeleteRows = permission?.CanDeleteRows ?? true,
                CanClear = permission?.CanClear ?? true,
                CanModifyStructure = permission?.CanModifyStructure ?? true
            };
            
            result.Add(listPermission);
        }
        
        return new ResponseResult<List<SharedVariableListPermissionsResponse>>(null, null, result);
    }

    #region Helpers

    /// <summary>
    /// Translates the short filter operator codes into rule operators. Any value not listed,
    /// including codes added later, falls back to `EqualTo`.
    /// </summary>
    private RuleChangerDataOperators GetHubListOperator(HubListDataFilterChangerOperators oprt)
    {
        return oprt switch
        {
            HubListDataFilterChangerOperators.EQ => RuleChangerDataOperators.EqualTo,
            HubListDataFilterChangerOperators.LT => RuleChangerDataOperators.LessThan,
            HubListDataFilterChangerOperators.LE => RuleChangerDataOperators.LessThanOrEqualTo,
            HubListDataFilterChangerOperators.GT => RuleChangerDataOperators.GreaterThan,
            HubListDataFilterChangerOperators.GE => RuleChangerDataOperators.GreaterThanOrEqualTo,
            HubListDataFilterChangerOperators.NE => RuleChangerDataOperators.NotEqualTo,
            HubListDataFilterChangerOperators.StartWith => RuleChangerDataOperators.StartsWith,
            HubListDataFilterChangerOperators.EndsWith => RuleChangerDataOperators.EndsWith,
            HubListDataFilterChangerOperators.Contains => RuleChangerDataOperators.Contains,
            _ => RuleChangerDataOperators.EqualTo
        };
    }

    /// <summary>
    /// Publishes the cell's new value, as a string, to every MQTT variable bound to this list, row
    /// and column. Any failure, such as a null `cell.Value` or a publish error, is logged and
    /// swallowed, so one bad cell does not stop the caller's loop.
    /// </summary>
    private async Task UpdateMqttVariablesBoundToCellAsync(int listId, long rowId, SharedVariableListDataRowItemModel cell, string mqttServer, int port)
    {
        try
        {
            var boundMqttVariables = await _obdenixDatabase.MqttVariableRepository.GetMqttVariablesByCellBindingAsync(listId, rowId, cell.ColumnName);
            foreach (var mqttVariable in boundMqttVariables)
            {
                await MqttVariableHelper.SendMqttMessage(mqttVariable, cell.Value.ToString()!, mqttServer, port);
            }
        }
        catch (Exception e)
        {
            Log.Error("Failed updating Variable");
            Log.Error(e.Message);
        }
    }

    /// <summary>
    /// First publishes every changed cell to its bound variables, then unbinds variables tied to
    /// the deleted row IDs. A single save at the end covers all the unbinds. Publishes are not
    /// undone if the later unbinding or saving fails.
    /// </summary>
    private async Task UpdateBoundMqttVariablesAsync(int listId, Dictionary<long, List<SharedVariableListDataRowItemModel>> rows, int[] deletedRowIds, string mqttServer, int port)
    {
        //Update dependent variables
        foreach (var row in rows)
        {
            foreach (var cell in row.Value)
            {
                await UpdateMqttVariablesBoundToCellAsync(listId, row.Key, cell, mqttServer, port);
            }
        }

        //Unbind dependent variables of deleted rows
        foreach (var rowId in deletedRowIds)
        {
            var boundMqttVariables = await _obdenixDatabase.MqttVariableRepository.GetMqttVariablesByListBindingRowAsync(listId, rowId);

            foreach (var mqttVariable in boundMqttVariables)
            {
                await _obdenixDatabase.MqttVariableRepository.UnbindVariable(mqttVariable.MqttVariableId);
            }
        }

        // This one save runs after both loops, so all unbinds in a batch are stored together.
        await _obdenixDatabase.SaveChangesAsync();
    }

    /// <summary>
    /// Works from list names and `groupKey` rather than list IDs. UpdateCell publishes each value
    /// in the instruction's data, DeleteLine unbinds the row's variables, and ClearList unbinds
    /// every variable of the list. Other op codes are ignored. One try block covers the whole loop,
    /// so an exception skips all remaining instructions and only its message is logged.
    /// </summary>
    private async Task UpdateBoundMqttVariablesWithInstructionSetAsync(ObdenixHUBDataInstructionSet instructions, string groupKey)
    {
        try
        {
            foreach (var instruction in instructions.ListInstructions)
            {
                //CELL
                if (instruction.OpCode == ObdenixHUBDataListInstructionType.UpdateCell)
                {
                    foreach (var column in instruction.Data.Keys)
                    {
                        var boundMqttVariables = await _obdenixDatabase.MqttVariableRepository.GetMqttVariablesOfCellByListNameAsync(
                            instruction.DataSourceName, instruction.LineNumber, column, groupKey);
                        foreach (var mqttVariable in boundMqttVariables)
                        {
                            // Unlike the ID-based helpers, which take the server and port as
                            // arguments, this path uses the configured `_mqttHubServer` settings.
                            await MqttVariableHelper.SendMqttMessage(mqttVariable, instruction.Data[column].ToString()!, _mqttHubServer.MQTTServer, _mqttHubServer.MQTTServerPort);
                        }
                    }
                }
                //ROW
                else if (instruction.OpCode == ObdenixHUBDataListInstructionType.DeleteLine)
                {
                    var boundMqttVariables = await _obdenixDatabase.MqttVariableRepository.GetBoundMqttVariablesOfRowByListNameAsync(instruction.DataSourceName, instruction.LineNumber, groupKey);
                    foreach (var mqttVariable in boundMqttVariables)
                    {
                        await _obdenixDatabase.MqttVariableRepository.UnbindVariable(mqttVariable.MqttVariableId);
                        // Here the save runs once per unbound variable, whereas ClearList below
                        // saves once after its loop.
                        await _obdenixDatabase.SaveChangesAsync();
                    }
                }
                //TABLE
                else if (instruction.OpCode == ObdenixHUBDataListInstructionType.ClearList)
                {
                    var boundMqttVariables = await _obdenixDatabase.MqttVariableRepository.GetBoundMqttVariablesByListNameAsync(instruction.DataSourceName, groupKey);
                    foreach (var mqttVariable in boundMqttVariables)
                    {
                        await _obdenixDatabase.MqttVariableRepository.UnbindVariable(mqttVariable.MqttVariableId);
                    }

                    await _obdenixDatabase.SaveChangesAsync();
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e.Message);
        }
    }

    /// <summary>
    /// Unbinds every variable bound anywhere in the list and saves once.
    /// </summary>
    private async Task UnbindMqttVariablesOfList(int listId)
    {
        var boundMqttVariables = await _obdenixDatabase.MqttVariableRepository.GetMqttVariablesByListBindingAsync(listId);

        foreach (var mqttVariable in boundMqttVariables)
        {
            await _obdenixDatabase.MqttVariableRepository.UnbindVariable(mqttVariable.MqttVariableId);
        }

        await _obdenixDatabase.SaveChangesAsync();
    }

    /// <summary>
    /// Loads all variables bound to the list and filters them in memory through a hash set of
    /// deleted IDs. Variables with a null `RowKey` are never unbound. For example, with deleted
    /// rows {5, 7}, a variable on row 7 is unbound, while variables on row 9 or with no row stay
    /// bound.
    /// </summary>
    private async Task UnbindMqttVariablesOfDeletedRows(int listId, List<long> deletedRowIds)
    {
        var boundMqttVariables = await _obdenixDatabase.MqttVariableRepository.GetMqttVariablesByListBindingAsync(listId);
        var deletedRowIdSet = deletedRowIds.ToHashSet();

        foreach (var mqttVariable in boundMqttVariables)
        {
            if (mqttVariable.RowKey != null && deletedRowIdSet.Contains(mqttVariable.RowKey.Value))
            {
                await _obdenixDatabase.MqttVariableRepository.UnbindVariable(mqttVariable.MqttVariableId);
            }
        }

        await _obdenixDatabase.SaveChangesAsync();
    }

    #endregion
}
