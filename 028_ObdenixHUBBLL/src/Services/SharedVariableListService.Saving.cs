/*
 * Saves a shared variable list's definition and its row data, and keeps MQTT and SignalR consumers
 * in step with each save. A properties save first validates the name and columns. It then updates
 * or creates the table, moves the list into the requested list group, and applies or removes the
 * list's MQTT data exchange config. A data save parses JSON rows against the real table columns
 * and groups each row's values under its row id. It writes the rows and deletions, then passes the
 * same grouped rows to bound MQTT variables, the gateway publish and SignalR clients. Both entry
 * points catch exceptions and return them as failed ResponseResults instead of throwing.
 */
#region

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.MqttDataExchange;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.SignalR.Services.List;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace Obdenix.HUB.BLL.Services;

public partial class SharedVariableListService : ISharedVariableListService
{
    /// <summary>
    /// Returns ResponseResult&lt;bool&gt; with true on success; every failure, validation or
    /// thrown, comes back as an error ResponseResult carrying a message.
    /// </summary>
    public async Task<ResponseResult> SaveSharedVariableListPropertiesAsync(
        SharedVariableListPropertiesSaveRequest saveParams)
    {
        try
        {
            // 1. Validate Column Name & Column Type
            var validateColumnTypeResult = ValidateListColumns(saveParams.Name, saveParams.Columns);

            // A non-null result from column validation is already the error response, so it is
            // returned before anything is written.
            if (validateColumnTypeResult != null) return validateColumnTypeResult;

            // Both branches below dereference UserGroupId.Value, so a missing group must stop the
            // save here.
            if (saveParams.UserGroupId == null)
                return new ResponseResult("No user group was specified for the list.");

            // A name that fails the whitespace check is still accepted when it exactly matches
            // (ordinal) the stored name of the user's existing list. For example, keeping "My
            // List" passes, but renaming to it, or creating a new list with it, is rejected.
            if (ContainsWhitespace(saveParams.Name))
            {
                var existingName = saveParams.SharedVariableListID.HasValue
                    ? (await _obdenixDatabase.SharedVariableListRepository
                        .GetUserSharedVariableListAsync(saveParams.SharedVariableListID.Value, _session.UserID))?.Name
                    : null;

                // existingName is null for a new list or a list not found for this user, so any
                // such name fails the comparison.
                if (!string.Equals(saveParams.Name, existingName, StringComparison.Ordinal))
                    return new ResponseResult(GetListNameWhitespaceError(saveParams.Name));
            }

            // Filled in by whichever branch runs, so the MQTT config step after the branches can
            // key on the list id.
            var savedListId = 0;

            // 3. Levels of saving list info
            if (saveParams.SharedVariableListID != null) // Update List implementation
            {
                var listId = (int)saveParams.SharedVariableListID;
                savedListId = listId;
                var dataColumns = MapToDataColumnModels(saveParams.Columns);

                // If this change would cut existing text, SQL Server raises error 8152 or 2628,
                // which the first catch turns into a per-column message.
                await _obdenixDatabase.SharedVariableListRepository.UpdateTableAsync(listId, saveParams.Name,
                    saveParams.Description, _session.UserID, dataColumns);

                // Notify SignalR clients that the list structure has changed
                await _signalrNotificationService.SendListStructureChangedNotificationAsync(listId);

                // The user-group link row holds the list's group assignment. If no link exists,
                // nothing is reassigned but SaveChangesAsync still runs.
                var meshGroup = await _obdenixDatabase.UserGroupSharedVariableListRepository.FirstOrDefaultAsync(
                    g => g.UserGroupId == saveParams.UserGroupId.Value &&
                         g.SharedVariableListId == listId);

                // Update the SharedVariableListGroupId
                var existingSharedVariableListGroupId = meshGroup?.SharedVariableListGroupId;

                // The old group id is read before this overwrite so the previous group can be
                // checked for cleanup afterwards.
                if (meshGroup != null) meshGroup.SharedVariableListGroupId = saveParams.SharedVariableListGroupId;

                await _obdenixDatabase.SaveChangesAsync();

                // Delete the old group if it's now empty (except for Default group)
                if (existingSharedVariableListGroupId.HasValue)
                    await DeleteSharedVariableListGroupIfLastList((int)existingSharedVariableListGroupId);
            }
            else // Create new List implementation
            {
                var schemaColumns = MapToSchemaColumns(saveParams.Columns);

                // The new list's id is returned and becomes the key for the link lookup and the
                // MQTT config.
                var newSharedVariableListId =
                    await _obdenixDatabase.SharedVariableListRepository.CreateNewTableAsync(saveParams.Name,
                        saveParams.Description,
                        _session.UserID, schemaColumns, null, true);

                savedListId = newSharedVariableListId;

                // The group assignment is written only if a link row for this user group and the
                // new list exists; otherwise the list keeps whatever group it was created with.
                var userGroup = await _obdenixDatabase.UserGroupSharedVariableListRepository.FirstOrDefaultAsync(g =>
                    g.UserGroupId == saveParams.UserGroupId.Value &&
                    g.SharedVariableListId == newSharedVariableListId);

                // To save the new UserGroupID for this SharedVariableList
                if (userGroup != null)
                {
                    userGroup.SharedVariableListGroupId = saveParams.SharedVariableListGroupId;
                    await _obdenixDatabase.SaveChangesAsync();
                }
            }

            // MQTT data exchange settings apply only when the current project is Obdenix; other
            // projects skip this step entirely.
            if (ApplicationContext.CurrentProject == ProjectType.Obdenix)
            {
                // A missing or disabled config removes any stored MQTT settings for the list; an
                // enabled one saves its topic, QoS and retain flag.
                if (saveParams.MqttDataExchangeConfig is not { Enabled: true })
                    await _mqttDataExchangeService.RemoveListConfigAsync(savedListId);
                else if (saveParams.MqttDataExchangeConfig?.Enabled is true)
                    await _mqttDataExchangeService.SaveListConfigAsync(new MqttDataExchangeListConfigRequest
                    {
                        SharedVariableListId = savedListId,
                        Topic = saveParams.MqttDataExchangeConfig.Topic,
                        QoS = saveParams.MqttDataExchangeConfig.QoS,
                        Retain = saveParams.MqttDataExchangeConfig.Retain
                    });
            }

            // 4. Return Success Result
            return new ResponseResult<bool>(data: true);
        }
        catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number is 2628 or 8152)
        {
            // Shrinking a String column would cut existing cells. Name the columns that do not fit
            // so the user knows what to widen or where to raise Unlimited.
            Log.Warning(ex, "Variable list column shrink truncation on list {ListId}", saveParams.SharedVariableListID);
            // The when filter sends only truncation errors here; any other SqlException reaches
            // the generic catch below.
            var message = await BuildColumnTruncationMessageAsync(saveParams);
            return new ResponseResult(message);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            // The raw exception message is returned to the caller as the error text.
            return new ResponseResult(ex.Message);
        }
    }

    /// <summary>
    /// Builds the error text for a failed column shrink, listing the String columns whose stored
    /// data is longer than their new limit. It falls back to a generic message when the columns
    /// cannot be named.
    /// </summary>
    private async Task<string> BuildColumnTruncationMessageAsync(SharedVariableListPropertiesSaveRequest saveParams)
    {
        // A new list has no stored data to inspect, so only the generic message applies.
        if (saveParams.SharedVariableListID is not { } listId)
            return "The selected length is too small for the data already stored in one or more columns. Choose a larger length or Unlimited.";

        try
        {
            // Current longest value per stored column name, used to compare against each requested
            // length.
            var maxLengths = await _obdenixDatabase.SharedVariableListRepository.GetColumnMaxCharLengthsAsync(listId);
            var offenders = new List<string>();

            foreach (var column in saveParams.Columns)
            {
                if (!string.Equals(column.Type, "String", StringComparison.OrdinalIgnoreCase))
                    continue;
                // Columns with no limit or a non-positive one are skipped.
                if (column.MaxLength is not { } newLimit || newLimit <= 0)
                    continue;

                // OriginalName is used so a renamed column matches its stored name. For example, a
                // column renamed from "Code" to "Label" with 40 characters stored and a new limit
                // of 20 is reported as "'Label' (contains up to 40 characters, selected 20)".
                var lookupName = string.IsNullOrEmpty(column.OriginalName) ? column.Name : column.OriginalName;
                if (lookupName != null && maxLengths.TryGetValue(lookupName, out var currentMax) && currentMax > newLimit)
                    offenders.Add($"'{column.Name}' (contains up to {currentMax} characters, selected {newLimit})");
            }

            if (offenders.Count > 0)
                return "The selected length is too small for existing data in: " + string.Join("; ", offenders)
                       + ". Choose a larger length or Unlimited.";
        }
        catch (Exception diagnosticEx)
        {
            // A failed diagnosis is only logged, because the user still needs the truncation
            // error; the generic message follows.
            Log.Warning(diagnosticEx, "Failed to diagnose column truncation for list {ListId}", listId);
        }

        return "The selected length is too small for the data already stored in one or more columns. Choose a larger length or Unlimited.";
    }

    /// <summary>
    /// Parses the JSON row array, upserts and deletes rows, then pushes the same changes to
    /// MQTT-bound variables, the gateway and SignalR clients. A parse error, a null list id or an
    /// unknown column name throws and is returned as an error result.
    /// </summary>
    public async Task<ResponseResult> SaveSharedVariableListDataAsync(SharedVariableListDataSaveRequest saveParams,
        string mqttServer, int port)
    {
        try
        {
            // Deserialize string into JSON Object
            var jsonArray = JArray.Parse(saveParams.JSONData);

            // Loop all into inner object
            dynamic rows = jsonArray;

            // Retrieve the name of SharedVariableTable
            var vList = await _obdenixDatabase.SharedVariableListRepository.GetUserSharedVariableListAsync(
                saveParams.SharedVariableListID.Value,
                _session.UserID);

            // A list not owned by or visible to this user yields the localized not-found message.
            if (vList != null)
            {
                // 1. Get Real Table Structure
                var vListColumnStructure =
                    await _obdenixDatabase.SharedVariableListRepository.GetDataTableStructureAsync(vList.Name,
                        _session.UserID, true);

                // Mapping into response object to parse column type
                Dictionary<string, SharedVariableListDataColumnResponse> columns = new();
                foreach (DataColumn col in vListColumnStructure.Columns)
                    columns.Add(col.ColumnName, new SharedVariableListDataColumnResponse(col));

                // 2. Parse data into object
                Dictionary<long, List<SharedVariableListDataRowItemModel>> dataModelRows = new();

                foreach (var rowObj in rows)
                {
                    long rowId = 0; // Default value for upsert (Create new)
                    List<SharedVariableListDataRowItemModel> dataModelRow = new();

                    foreach (var item in rowObj)
                    {
                        string colName = item.Name;
                        dynamic val = item.Value;

                        SharedVariableListColumnTypeEnum varType = columns[colName.ToString()].Type;

                        if (varType != SharedVariableListColumnTypeEnum.Identifier)
                        {
                            SharedVariableListDataRowItemModel model = new()
                            {
                                ColumnName = Convert.ToString(colName),
                                Value = val,
                                Type = varType
                            };

                            dataModelRow.Add(model);
                        }
                        else
                        {
                            // For example, rows with ids 0, 0 and -1 get keys 0, -1 and then -2,
                            // because -1 is already taken when the third row arrives.
                            rowId = Convert.ToInt64(val);
                            // New rows (id 0 or below) that repeat a key get the next free
                            // non-positive key, so several new rows can be saved together.
                            while (rowId <= 0 && dataModelRows.ContainsKey(rowId))
                                rowId--;
                            // Dictionary.Add throws on a repeated key, so two existing rows with
                            // the same id fail the whole save through the outer catch before
                            // anything is written.
                            dataModelRows.Add(rowId, new List<SharedVariableListDataRowItemModel>());
                        }
                    }

                    dataModelRows[rowId].AddRange(dataModelRow);
                }

                // Remove any existing rows that have no columns to update
                foreach (var key in dataModelRows.Where(r => r.Key > 0 && r.Value.Count == 0).Select(r => r.Key).ToList())
                    dataModelRows.Remove(key);

                // Returns the ids of newly inserted rows; the gateway publish needs them because
                // new rows had only temporary non-positive keys.
                var addedIds =
                    await _obdenixDatabase.SharedVariableListRepository.UpdateTableDataAsync(vList.Name,
                        dataModelRows,
                        saveParams.DeletedRowIDs,
                        _session.UserID);

                // Bound MQTT variables get the same grouped rows and deletions that were just
                // written to the table.
                await UpdateBoundMqttVariablesAsync(vList.SharedVariableListId, dataModelRows, saveParams.DeletedRowIDs, mqttServer, port);

                // Update entity for gateway app
                await PublishMqttListDataAsync(addedIds, null, vList.SharedVariableListId, null, saveParams.DeletedRowIDs,
                    dataModelRows.Keys.Where(id => id > 0).ToList());

                // Send item-level updates so SingleList bindings refresh without a full reload
                await _signalrNotificationService.SendListUpdatedNotificationAsync(vList.SharedVariableListId, dataModelRows, saveParams.DeletedRowIDs);

                return new ResponseResult<bool>(data: true);
            }

            // Looked up from resources so the not-found text is localized.
            var notFoundMessage = ResourcesHelper.GetValue("_General_TheSharedVariableListWasNotFound");
            return new ResponseResult(notFoundMessage);
        }
        catch (Exception ex)
        {
            // Logged and returned as the error text.
            Log.Error(ex, ex.Message);
            return new ResponseResult(ex.Message);
        }
    }
}
