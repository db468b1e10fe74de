/*
 * Gives callers identified by a user group key access to shared variable lists and exports lists
 * as CSV files. The key-based methods read filtered rows, apply instruction sets, and create,
 * update or delete list tables through the repositories on _obdenixDatabase. Changes are then
 * announced through the SignalR notification service, and saved data is also sent out over MQTT.
 * The single-list exports produce CSV bytes for the session user, either a template with a header
 * and a placeholder row or the full content. BuildListsExportZipAsync runs either export once per
 * id and bundles the results into one ZIP. EscapeCsvValue is the quoting rule for every CSV cell
 * written here, while ParseCsvLine and UnescapeCsvValue split and unwrap CSV text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BLL.SignalR.Services.List;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.BLL.Services
{
    /// <summary>
    /// Service for handling shared variable list operation
    /// </summary>
    public partial class SharedVariableListService : ISharedVariableListService
    {
        /// <summary>
        /// Gets the data for a shared variable list with the specified name and user group key.
        /// </summary>
        /// <param name="userGroupKey">The user group key associated with the shared variable list.</param>
        /// <param name="name">The name of the shared variable list.</param>
        /// <param name="isAscendingOrder">
        /// A boolean indicating whether the data should be sorted in ascending order.
        /// </param>
        /// <param name="maxRows">
        /// The maximum number of rows to retrieve.
        /// </param>
        /// <param name="filterOptionModelJson">
        /// Optional JSON string containing filter options for the shared variable list.
        /// </param>
        /// <param name="skipRows">
        /// Optional number of rows to skip in the result set.
        /// </param>
        /// <returns>
        /// A task representing the asynchronous operation, with a result of <see cref="ResponseResult"/>.
        /// </returns>
        public async Task<ResponseResult> GetSharedVariableListDataByUserGroupKeyAsync(
            string userGroupKey,
            string name,
            bool isAscendingOrder,
            int? maxRows,
            string filterOptionModelJson = null,
            HubListRequest hubListRequestModel = null,
            int? skipRows = null,
            string format = null)
        {
            // Any failure, including malformed filter JSON, is logged and its message is returned
            // as an error result instead of being thrown.
            try
            {
                // Stays null when neither filter JSON nor a request model is given, so the
                // repository receives no filter options.
                VariableListFilterOptionModel filterOptionModel = null;

                if (!string.IsNullOrEmpty(filterOptionModelJson) || hubListRequestModel != null)
                {
                    // An already parsed request model takes precedence; the JSON string is only
                    // deserialized when no model was passed.
                    if (hubListRequestModel == null)
                    {
                        hubListRequestModel = JsonConvert.DeserializeObject<HubListRequest>(filterOptionModelJson);
                    }

                    // DataFilter may arrive with or without its outer braces. A value such as
                    // "AndBlockConditionItems":[] is wrapped to {"AndBlockConditionItems":[]}
                    // before deserializing, while a value that already starts with { is used as it
                    // is.
                    HubListDataFilterModel mainFilterModel =
                        JsonConvert.DeserializeObject<HubListDataFilterModel>(
                            hubListRequestModel?.DataFilter?.StartsWith("{") == true
                            ? hubListRequestModel?.DataFilter
                            : $"{{{hubListRequestModel?.DataFilter}}}");
                    
                    // Sort column, visible columns and SQL script are copied straight from the
                    // request; the filter conditions below are translated separately.
                    filterOptionModel = new VariableListFilterOptionModel();
                    filterOptionModel.SortColumn = hubListRequestModel.SortColumnName;
                    filterOptionModel.Columns = hubListRequestModel.Columns;
                    filterOptionModel.SqlScript = hubListRequestModel.SqlScript;

                    if (mainFilterModel != null)
                    {
                        // Converts the HUB filter shape into the repository's condition model,
                        // which holds top-level AND conditions plus OR blocks that each hold their
                        // own AND conditions.
                        VariableListFilterConditionModel conditionModel = new VariableListFilterConditionModel();

                        foreach (var item in mainFilterModel.AndBlockConditionItems)
                        {
                            // The left side is the raw column reference and the operator is mapped
                            // through GetHubListOperator. The right side prefers the runtime value
                            // and falls back to the raw value when that is null.
                            conditionModel.AndBlockConditionItems.Add(new ContitionBlockItemModel()
                            {
                                LeftValue = item.LeftValue.RawValue,
                                Operator = GetHubListOperator(item.Operator),
                                RightValue = item.RightValue.RuntimeValue ?? item.RightValue.RawValue
                            });
                        }

                        // Each OR block becomes its own OrBlockItemModel, and its AND conditions
                        // are mapped with the same rules as the top-level ones.
                        foreach (var orBlockItem in mainFilterModel.OrBlockItems)
                        {
                            OrBlockItemModel populatedOrBlockItemModel = new OrBlockItemModel();
                            conditionModel.OrBlockItems.Add(populatedOrBlockItemModel);

                            foreach (var item in orBlockItem.AndBlockConditionItems)
                            {
                                populatedOrBlockItemModel.AndBlockConditionItems.Add(new ContitionBlockItemModel()
                                {
                                    LeftValue = item.LeftValue.RawValue,
                                    Operator = GetHubListOperator(item.Operator),
                                    RightValue = item.RightValue.RuntimeValue ?? item.RightValue.RawValue
                                });
                            }
                        }

                        filterOptionModel.VariableListFilterConditionModel = conditionModel;
                    }
                }

                // maxRows and skipRows are passed through unchanged for paging, so null values
                // reach the repository as null.
                var result = await this._obdenixDatabase.SharedVariableListRepository.GetSharedVariableListDataAsync(
                        userGroupKey,
                        name,
                        isAscendingOrder,
                        maxRows,
                        filterOptionModel,
                        skipRows
                    );

                // Only a format of "csv", in any letter case, switches the response to CSV text;
                // null or any other value returns the structured VariableListDataResponse.
                if (string.Equals(format, "csv", StringComparison.OrdinalIgnoreCase))
                {
                    var csvResult = CsvFormatHelper.ConvertDataTableToCsv(result, true);
                    return new ResponseResult<string>(data: csvResult);
                }

                var responseResult = new VariableListDataResponse(result);
                return new ResponseResult<VariableListDataResponse>(data: responseResult);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return new ResponseResult(e.Message);
            }
        }

        /// <summary>
        /// Saves shared variable list data by user group key asynchronously.
        /// Deserializes ObdenixHUBDataInstructionSet from JSON and processes the instructions.
        /// </summary>
        /// <param name="userGroupKey">The user group key.</param>
        /// <param name="instructionJson">JSON string of ObdenixHUBDataInstructionSet.</param>
        /// <returns>A response result containing the operation status.</returns>
        public async Task<ResponseResult> SaveSharedVariableListDataByUserGroupKeyAsync(
            string userGroupKey,
            string instructionJson)
        {
            // Declared outside the try so the SQL and general error messages can name the op codes
            // being saved; it stays empty if deserialization fails.
            var instructionTypes = string.Empty;

            try
            {
                var instructionSet =
                    JsonConvert.DeserializeObject<ObdenixHUBDataInstructionSet>(instructionJson);

                // A null instruction set or one without ListInstructions is rejected before
                // anything is written.
                if (instructionSet?.ListInstructions == null) return new ResponseResult("Invalid instruction data.");
                
                // Builds a comma-separated list of the instructions' op codes, one per
                // instruction, used only in the error messages below.
                instructionTypes =
                    instructionSet.ListInstructions != null
                        ? string.Join(
                            ", ",
                            instructionSet.ListInstructions.Select(i => i.OpCode.ToString()))
                        : string.Empty;

                // Validation runs before the save, and an InvalidOperationException from here or
                // later is returned as a plain message by the first catch.
                instructionSet.Validate();

                // The save returns tuples for the inserted rows. The whole collection goes to MQTT
                // publishing, and the second item of each tuple forms the response data.
                var (insertedRowObjects, _) = await this._obdenixDatabase.SharedVariableListRepository
                    .SaveUserSharedVariableListDataAsync(
                        instructionSet,
                        userGroupKey);

                // Only instructions flagged Processed after the save are announced, and their
                // DataSourceName values are resolved to list records for the notification.
                var processedInstructions = instructionSet.ListInstructions.Where(i => i.Processed).ToList();
                var processedInstructionsWithListId =
                    await _obdenixDatabase.SharedVariableListRepository.GetSharedVariableListsByNamesAsync(
                    processedInstructions.Select(i => i.DataSourceName).ToArray());

                await this._signalrNotificationService
                    .SendListUpdatedNotificationAsync(processedInstructions, processedInstructionsWithListId);

                // Bound MQTT variables are updated from the same instruction set, and then the
                // list data is published. Every earlier argument is null, so only the
                // instruction-set tuple is supplied.
                await UpdateBoundMqttVariablesWithInstructionSetAsync(instructionSet, userGroupKey);

                await PublishMqttListDataAsync(
                    null, null, null, null, null, null, null,
                    (instructionSet, insertedRowObjects));

                return new ResponseResult<object>(data: insertedRowObjects.Select(t => t.Item2).ToList());
            }
            catch (InvalidOperationException e)
            {
                // Returned without logging. The catch clauses run from most to least specific: SQL
                // errors get a message with the op codes and the error text, and all other errors
                // get a generic message with the op codes.
                return new ResponseResult(e.Message);
            }
            catch (SqlException e)
            {
                Log.Error(e, e.Message);
                return new ResponseResult(ResourcesHelper.GetValue("_General_SavingSharedVariableListDataSqlError_0_1", instructionTypes, e.Message));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return new ResponseResult(ResourcesHelper.GetValue("_General_SavingSharedVariableListDataFailed_0", instructionTypes));
            }
        }

        /// <summary>
        /// Creates a new variable list for the specified user group key.
        /// </summary>
        /// <param name="userGroupKey">The user group key.</param>
        /// <param name="request">The request containing variable list details.</param>
        /// <returns>A response result indicating whether the creation was successful.</returns>
        public async Task<ResponseResult> CreateVariableListByUserGroupKeyAsync(
            string userGroupKey,
            CreateVariableListRequest request)
        {
            try
            {
                // Validate list name and columns
                var validationErrors = this.ValidateListColumns(request.Name, request.Columns);
                // A non-null result from ValidateListColumns is itself the error response and is
                // returned unchanged, so nothing is created.
                if (validationErrors != null)
                {
                    return validationErrors;
                }

                var userGroup =
                    await this._obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);

                // An unknown key yields a 404 result rather than an exception.
                if (userGroup == null)
                {
                    return new ResponseResult("User group not found.", statusCode: 404);
                }

                // Request columns are mapped to schema columns, and the table is created under the
                // UserGroupId resolved from the key.
                var schemaColumns = MapToSchemaColumns(request.Columns);

                await _obdenixDatabase.SharedVariableListRepository.CreateNewTableAsync(
                    request.Name,
                    request.Description,
                    null,
                    schemaColumns,
                    userGroup.UserGroupId,
                    true);

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);

                return new ResponseResult(e.Message);
            }
        }

        /// <summary>
        /// Updates an existing variable list for the specified user group key.
        /// </summary>
        /// <param name="userGroupKey">The user group key.</param>
        /// <param name="request">The request containing updated variable list details.</param>
        /// <returns>A response result indicating whether the update was successful.</returns>
        public async Task<ResponseResult> UpdateVariableListByUserGroupKeyAsync(
            string userGroupKey,
            UpdateVariableListRequest request)
        {
            try
            {
                // A non-empty NewName renames the list, and that target name is the one validated
                // and stored; the lookup below still uses the current Name.
                var targetName = !string.IsNullOrEmpty(request.NewName) ? request.NewName : request.Name;
                var validationErrors = this.ValidateListColumns(targetName, request.Columns);

                if (validationErrors != null) return validationErrors;

                var lists = await this._obdenixDatabase.SharedVariableListRepository.GetSharedVariableListsAsync(userGroupKey);
                // Searches the lists returned for this user group key and matches the name
                // case-insensitively, so "Orders" finds "orders".
                var list = lists.FirstOrDefault(l => l.Name.Equals(request.Name, StringComparison.OrdinalIgnoreCase));

                if (list == null)
                {
                    return new ResponseResult("Variable list not found.", statusCode: 404);
                }

                // The acting user id is taken from the group's first member; a missing group or a
                // group with no users gives 0.
                var userId = (await this._obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey))?
                    .UserGroupUsers?.FirstOrDefault()?.UserId ?? 0;

                var dataColumns = MapToDataColumnModels(request.Columns);

                await _obdenixDatabase.SharedVariableListRepository.UpdateTableAsync(
                    list.SharedVariableListId,
                    targetName,
                    request.Description,
                    userId,
                    dataColumns);

                // Clients are told the structure changed only after UpdateTableAsync completes,
                // using the id of the list found above.
                await this._signalrNotificationService.SendListStructureChangedNotificationAsync(list.SharedVariableListId);

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return new ResponseResult(e.Message);
            }
        }

        /// <summary>
        /// Deletes a variable list for the specified user group key and name.
        /// </summary>
        /// <param name="userGroupKey">The user group key.</param>
        /// <param name="name">The name of the variable list to delete.</param>
        /// <returns>A response result indicating whether the deletion was successful.</returns>
        public async Task<ResponseResult> DeleteVariableListByUserGroupKeyAsync(
            string userGroupKey,
            string name)
        {
            try
            {
                // A null or empty name is refused before any database access.
                if (string.IsNullOrEmpty(name))
                {
                    return new ResponseResult(ResourcesHelper.GetValue("_General_TheNameIsRequired"));
                }

                var lists = (await this._obdenixDatabase.SharedVariableListRepository.GetSharedVariableListsAsync(userGroupKey));
                var list = lists.FirstOrDefault(l => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

                if (list == null)
                {
                    return new ResponseResult("Variable list not found.", statusCode: 404);
                }

                // The group link is read before DeleteTable so its SharedVariableListGroupId is at
                // hand for the cleanup after the table is gone.
                var userGroupSharedVariableList =
                    await this._obdenixDatabase.UserGroupSharedVariableListRepository.FirstOrDefaultAsync(x =>
                        x.SharedVariableListId == list.SharedVariableListId);

                var sharedVariableListGroupId =
                    userGroupSharedVariableList?.SharedVariableListGroupId;

                var result = await this._obdenixDatabase.SharedVariableListRepository.DeleteTable(list.SharedVariableListId, list.Name, false, 0);

                // Group cleanup runs only when the list had a group link, and the result returned
                // is DeleteTable's, not the cleanup's.
                if (sharedVariableListGroupId.HasValue)
                {
                    await this.DeleteSharedVariableListGroupIfLastList(sharedVariableListGroupId.Value);
                }

                return new ResponseResult<bool>(data: result);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return new ResponseResult(e.Message);
            }
        }

        /// <summary>
        /// Builds a CSV template for one list of the session user: a header row of column names and
        /// a single placeholder row, encoded as UTF-8 without a byte-order mark. A list that is not
        /// found throws instead of returning an error result.
        /// </summary>
        public async Task<ResponseResult<byte[]>> ExportSharedVariableListAsync(int sharedVariableListId)
        {
            var sharedVariableList = await this._obdenixDatabase
                .SharedVariableListRepository.GetUserSharedVariableListAsync(sharedVariableListId, _session.UserID);

            if (sharedVariableList != null)
            {
                var structureTable = await _obdenixDatabase.SharedVariableListRepository
                    .GetDataTableStructureAsync(sharedVariableList.Name, _session.UserID, true);

                //encode the table structure to CSV
                var headers = new List<string>();
                // Each non-ID column gets a placeholder: "" for text, false for booleans and 0 for
                // every other type.
                var dummyData = new List<string>();

                foreach (DataColumn column in structureTable.Columns)
                {
                    // The ID column, matched in any letter case, is left out of both rows.
                    if (!column.ColumnName.Equals("ID", StringComparison.OrdinalIgnoreCase))
                    {
                        headers.Add(EscapeCsvValue(column.ColumnName));

                        if (column.DataType == typeof(string))
                        {
                            dummyData.Add(EscapeCsvValue(""));
                        }
                        else if (column.DataType == typeof(bool))
                        {
                            dummyData.Add("false");
                        }
                        else
                        {
                            dummyData.Add("0");
                        }
                    }
                }

                // Cells are joined with a fixed comma and the two rows with \n, with no trailing
                // line break. For example, columns ID, Name (string), Active (bool) and Qty (int)
                // give Name,Active,Qty and then "",false,0.
                var csvContent = string.Join(",", headers) + "\n" + string.Join(",", dummyData);

                return new ResponseResult<byte[]>(data: Encoding.UTF8.GetBytes(csvContent));
            }

            throw new Exception(ResourcesHelper.GetValue("_General_TheSharedVariableListWasNotFound"));
        }

        /// <summary>
        /// Exports multiple shared variable lists, each as its own CSV structure template,
        /// bundled into a ZIP archive. Each entry is named after the list's own name.
        /// Per-list failures are skipped and reported via a "_export-errors.txt" entry rather
        /// than aborting the whole export.
        /// </summary>
        public Task<ResponseResult<byte[]>> ExportSharedVariableListsAsZipAsync(List<int> sharedVariableListIds)
        {
            // Because the template export is the per-list step, its not-found exception is caught
            // by the builder and reported for that list instead of ending the whole export.
            return BuildListsExportZipAsync(sharedVariableListIds, ExportSharedVariableListAsync);
        }

        public static string EscapeCsvValue(string value)
        {
            // Null and empty both become a quoted empty field "" rather than nothing.
            if (string.IsNullOrEmpty(value))
                return "\"\"";

            // Commas, the culture list separator, quotes, "\n" and "\r" trigger quoting.
            if (value.Contains(",") || value.Contains(CultureInfo.CurrentCulture.TextInfo.ListSeparator) || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
            {
                // Inner quotes are doubled before wrapping, so say "hi" becomes "say ""hi""" and
                // a,b becomes "a,b".
                value = value.Replace("\"", "\"\"");
                return $"\"{value}\"";
            }

            return value;
        }

        /// <summary>
        /// Exports every row of one list as CSV for the session user: a header row, then one line
        /// per data row. Cells are separated by the current culture's list separator, and the
        /// output is encoded as UTF-8 with a byte-order mark.
        /// </summary>
        public async Task<ResponseResult<byte[]>> ExportSharedVariableListContentAsync(int sharedVariableListId)
        {
            var sharedVariableList = await this._obdenixDatabase
                .SharedVariableListRepository.GetUserSharedVariableListAsync(sharedVariableListId, _session.UserID);

            var dataTable = await this._obdenixDatabase.SharedVariableListRepository
                .GetFullDataTableAsync(sharedVariableList?.Name, _session.UserID);

            List<string> columns = new List<string>();
            var sb = new StringBuilder();
            var invariantCulture = new CultureInfo("en-us");
            var csvSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            List<string> csvColumnValues = new List<string>();

            // Collects the column names other than id, matched case-insensitively. The plain names
            // drive the row reads and the escaped ones form the header.
            foreach (var column in dataTable.Columns)
            {
                string columnName = column.ToString();

                if (!columnName.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    columns.Add(columnName);
                    csvColumnValues.Add(EscapeCsvValue(columnName));
                }
            }

            sb.AppendLine(string.Join(csvSeparator, csvColumnValues));

            // Rows are read in table order through a DataTableReader, and each kept column is read
            // by name.
            var reader = dataTable.CreateDataReader();
            while (reader.Read())
            {
                var dataValues = new List<string>();

                foreach (var column in columns)
                {
                    var raw = reader.GetFieldType(column);
                    var value = reader[column];
                    string val;

                    // Long and double values are formatted with the en-us culture, so 1234.5 is
                    // written with a dot. Booleans become lowercase true or false. Anything else
                    // uses ToString, where DBNull gives an empty string, and a null gives an empty
                    // string too.
                    if (value is long i)
                    {
                        val = i.ToString(invariantCulture);
                    }
                    else if (value is double d)
                    {
                        val = d.ToString(invariantCulture);
                    }
                    else if (value is bool b)
                    {
                        val = b ? "true" : "false";
                    }
                    else
                    {
                        val = value?.ToString() ?? "";
                    }

                    // Every cell passes through EscapeCsvValue, so an empty value is written as ""
                    // and text containing the separator is quoted.
                    dataValues.Add(EscapeCsvValue(val));
                }

                sb.AppendLine(string.Join(csvSeparator, dataValues));
            }

            // Encoding.UTF8.GetBytes writes no preamble, so the byte-order mark is prepended by
            // hand before the CSV bytes.
            var utf8Bom = new byte[] { 0xEF, 0xBB, 0xBF };

            // AppendLine leaves a line break after the last row. Trimming \n and then \r removes
            // it whether it is \n or \r\n.
            var bytes = Encoding.UTF8.GetBytes(sb.ToString()
                .TrimEnd('\n').TrimEnd('\r'));

            return new ResponseResult<byte[]>(data: utf8Bom.Concat(bytes).ToArray());
        }

        /// <summary>
        /// Exports the full content (all current data rows) of multiple shared variable lists,
        /// each as its own CSV file, bundled into a ZIP archive. Each entry is named after the
        /// list's own name. Per-list failures are skipped and reported via a
        /// "_export-errors.txt" entry rather than aborting the whole export.
        /// </summary>
        public Task<ResponseResult<byte[]>> ExportSharedVariableListsContentAsZipAsync(List<int> sharedVariableListIds)
        {
            // The content export is the per-list step here; the builder looks each list up first,
            // and the export looks it up again.
            return BuildListsExportZipAsync(sharedVariableListIds, ExportSharedVariableListContentAsync);
        }

        /// <summary>
        /// Builds a ZIP archive with one CSV entry per list, each produced by the given
        /// single-list export delegate.
        /// </summary>
        private async Task<ResponseResult<byte[]>> BuildListsExportZipAsync(
            List<int> sharedVariableListIds,
            Func<int, Task<ResponseResult<byte[]>>> exportSingleAsync)
        {
            // Duplicate ids are removed first, so [3, 3, 5] exports two lists. A null input stays
            // null and is left to ValidateBulkListIds, and a non-null message from it ends the
            // call as an error result.
            var idList = sharedVariableListIds?.Distinct().ToList();
            var validationError = ValidateBulkListIds(idList);

            if (validationError != null)
            {
                return new ResponseResult<byte[]>(validationError);
            }

            // errors collects one line per skipped list and entryCount counts the CSV entries
            // written. Together they decide whether an error entry is added and whether the call
            // succeeds.
            var errors = new List<string>();
            var entryCount = 0;

            // The archive writes into this memory stream. leaveOpen keeps the stream usable after
            // the archive is disposed, and that disposal finishes the ZIP before it is copied out
            // below.
            using var zipStream = new MemoryStream();

            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, leaveOpen: true))
            {
                // Entry names are tracked case-insensitively, so two lists whose names differ only
                // in case cannot collide inside the archive.
                var usedEntryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var sharedVariableListId in idList)
                {
                    try
                    {
                        // The list is looked up for the session user before exporting, which gives
                        // a named error for a missing list and supplies the name used for the
                        // entry.
                        var sharedVariableList = await _obdenixDatabase.SharedVariableListRepository
                            .GetUserSharedVariableListAsync(sharedVariableListId, _session.UserID);

                        if (sharedVariableList == null)
                        {
                            errors.Add($"List {sharedVariableListId}: {ResourcesHelper.GetValue("_General_TheVariableListCouldNotBeFound")}");
                            continue;
                        }

                        var exportResult = await exportSingleAsync(sharedVariableListId);

                        // A null result, an error result or one without data is recorded with its
                        // error texts joined by "; " (or "export failed" when it carries none),
                        // and the loop moves on.
                        if (exportResult == null || exportResult.HasErrors || exportResult.Data == null)
                        {
                            errors.Add($"{sharedVariableList.Name}: {(exportResult?.Errors != null ? string.Join("; ", exportResult.Errors) : "export failed")}");
                            continue;
                        }

                        // Characters that are invalid in file names are replaced by underscores,
                        // so a/b becomes a_b.csv.
                        var baseName = string.Join("_", sharedVariableList.Name.Split(Path.GetInvalidFileNameChars()));
                        var entryName = $"{baseName}.csv";

                        var suffix = 2;

                        // HashSet.Add returns false for a name already used, so suffixes start at
                        // 2. Lists named Sales and sales give Sales.csv and sales (2).csv, and a
                        // third, SALES, gives SALES (3).csv.
                        while (!usedEntryNames.Add(entryName))
                        {
                            entryName = $"{baseName} ({suffix}).csv";
                            suffix++;
                        }

                        var entry = archive.CreateEntry(entryName);

                        using (var entryStream = entry.Open())
                        {
                            await entryStream.WriteAsync(exportResult.Data);
                            entryCount++;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception for one list is logged and recorded, including the
                        // not-found exception of the template export, so the remaining lists are
                        // still exported.
                        Log.Error(e, e.Message);
                        errors.Add($"List {sharedVariableListId}: {e.Message}");
                    }
                }

                // The error report is added only next to at least one exported file. When nothing
                // succeeded, the errors are discarded and a single error result is returned
                // instead.
                if (errors.Count > 0 && entryCount > 0)
                {
                    var errorEntry = archive.CreateEntry("_export-errors.txt");

                    using (var errorWriter = new StreamWriter(errorEntry.Open()))
                    {
                        foreach (var errorLine in errors)
                        {
                            await errorWriter.WriteLineAsync(errorLine);
                        }
                    }
                }
            }

            if (entryCount == 0)
            {
                return new ResponseResult<byte[]>("None of the selected lists could be exported.");
            }

            // Read only after the using block, because the ZIP's closing records are written when
            // the archive is disposed.
            return new ResponseResult<byte[]>(data: zipStream.ToArray());
        }

        /// <summary>
        /// Strips one enclosing pair of double quotes when both ends carry one, so "a,b" becomes
        /// a,b. A lone quote character is returned unchanged because of the length check, and null
        /// or empty gives an empty string.
        /// </summary>
        private static string UnescapeCsvValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";

            if (value.StartsWith("\"") && value.EndsWith("\"") && value.Length >= 2)
            {
                value = value.Substring(1, value.Length - 2);
            }

            return value;
        }

        /// <summary>
        /// Splits one CSV line into fields on a delimiter of any length and ignores delimiters
        /// inside quotes. Enclosing quote characters stay in the field text and a doubled quote
        /// inside a quoted part becomes one quote, so a,"b,c",d with "," gives a, "b,c" and d.
        /// </summary>
        private static List<string> ParseCsvLine(string line, string delimiter)
        {
            var fields = new List<string>();
            var sb = new StringBuilder();

            bool inQuotes = false;
            var delimLen = delimiter.Length;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                bool isDelimiter = false;
                // The delimiter is compared as a span at every position where it still fits, so a
                // multi-character delimiter is matched whole.
                if (i + delimLen <= line.Length)
                {
                    isDelimiter = line.AsSpan(i, delimLen).SequenceEqual(delimiter);
                }

                if (isDelimiter && !inQuotes)
                {
                    fields.Add(sb.ToString());
                    sb.Clear();
                    // Skips the rest of a multi-character delimiter; the loop's own increment then
                    // moves past its last character.
                    i += (delimiter.Length - 1);
                }
                else if (c == '"')
                {
                    // Inside quotes, "" is an escaped quote: one quote is kept and the second
                    // character is skipped.
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        sb.Append('"');
                        i++;
                    }
                    else
                    {
                        // Any other quote opens or closes a quoted part and is itself kept in the
                        // field.
                        inQuotes = !inQuotes;
                        sb.Append(c);
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }

            // The last field has no delimiter after it, so it is added after the loop; an empty
            // line therefore yields one empty field.
            fields.Add(sb.ToString());
            return fields;
        }
    }
}
