using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using PCLCrypto;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.SignalR.Services.List;
using Obdenix.HUB.Common;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.Flows.Common.Models;
using System.Data;

namespace Obdenix.HUB.BLL.Services
{
    public partial class SharedVariableListService : ISharedVariableListService
    {
        /// <summary>
        /// Imports data from row where the first column is a title. The datatype is given by the file.
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="delimiter"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private async Task<List<int>> ImportCreateSharedVariableList(List<string> lines, string delimiter, string name)
        {
            // Create empty list
            var columns =
                ImportCreateListFormCsvFile(lines, delimiter)
                .Select(x => new SharedVariableListSchemaColumnData { Name = x.Key, Type = x.Value }).ToList();
            // Removed only after ImportCreateListFormCsvFile has read lines[0] as titles and
            // lines[1] for type detection. Removing it earlier would shift the first data row into
            // the title position.
            lines.RemoveAt(0); // Remove first line (column names)

            var types = new List<Type>();
            var colNames = new List<string>();
            // The columns argument is passed, so types and names come from the detected schema
            // rather than from an existing table, because the table does not exist yet.
            await ImportGetColumnTypesAndNames(types, colNames, name, columns);

            var rows = ImportCreateRowsFromCsvFile(lines, types, colNames, delimiter,
                out var issues);

            // Apply tiered/capped capacities to the schema before the table is created. The actual
            // successfully inserted values are not known until after the import attempt, but the
            // largest string per column can be derived here from the rows that will be inserted.
            ApplyImportedStringColumnLengths(columns, rows);

            // Create new SharedVariableList with rows
            var (addedListId, addedRowIds) =
                await _obdenixDatabase.SharedVariableListRepository.CreateNewTableWithRowsAsync(name,
                    "", _session.UserID, columns,
                    rows);

            await PublishMqttListDataAsync(listName: name, addedIds: addedRowIds);

            // The create path keeps the title row until the column schema has been derived and
            // removes it only afterwards, so by here lines holds the data rows alone. lines[0] is
            // read when the file had just one data row, and a trailing newline leaves an empty
            // last entry from the split.
            if (lines.Count < 2 && IsStructureLine(lines[0], delimiter))
            {
                // If table is empty, don't return issues
                return new List<int>();
            }

            return issues;
        }

        /// <summary>
        /// Adjusts the maximum allowed length of every string (<see cref="SharedVariableListColumnTypeEnum.String"/>)
        /// column in the import based on the largest actual value per column, rounded up to a capacity tier.
        /// </summary>
        private static void ApplyImportedStringColumnLengths(List<SharedVariableListSchemaColumnData> columns,
            Dictionary<long, List<SharedVariableListDataRowItemModel>> rows)
        {
            // Case-insensitive keys, so cells whose column name differs only in letter case from
            // the schema name still feed the same maximum.
            var maxLengthPerColumn = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            foreach (var item in rows.Values.SelectMany(row => row))
            {
                if (item.Type != SharedVariableListColumnTypeEnum.String)
                {
                    continue;
                }

                // A null value counts as length 0. A column whose cells are all null or empty
                // therefore still gets the tier for 0.
                var length = Convert.ToString(item.Value)?.Length ?? 0;
                if (!maxLengthPerColumn.TryGetValue(item.ColumnName, out var existing) || length > existing)
                {
                    maxLengthPerColumn[item.ColumnName] = length;
                }
            }

            foreach (var column in columns)
            {
                if (column.Type != SharedVariableListColumnTypeEnum.String)
                {
                    continue;
                }

                // A text column that has no cell in any row falls back to 0 and gets the smallest
                // tier rather than keeping an unset length.
                var maxLength = maxLengthPerColumn.TryGetValue(column.Name, out var value) ? value : 0;
                // The exact maximum is rounded up to a tier, so later appends of slightly longer
                // strings can still fit without changing the schema.
                column.MaxLength = DataTableHelper.CapacityTierFor(maxLength);
            }
        }

        private async Task<List<int>> ImportAppendSharedVariableList(List<string> lines, string delimiter, string name)
        {
            // Append keeps the existing table schema. The file's title row is dropped unread, so
            // the column order in the file must match the stored columns.
            lines.RemoveAt(0); // Remove first line (column names)
            return await ImportUpdateTable(lines, delimiter, name);
        }

        private async Task<List<int>> ImportOverwriteSharedVariableList(List<string> lines, string delimiter,
            string name)
        {
            lines.RemoveAt(0); // Remove first line (column names)

            // Rows are deleted before the bound variables are unbound and before the new rows are
            // inserted. If the later import throws, the list is left empty.
            await _obdenixDatabase.SharedVariableListRepository.DeleteTableAllDataAsync(name, _session.UserID);

            // Bound variables are looked up per user group, so only bindings of the caller's group
            // to this list name are released.
            var userGroupKey = (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID)).Key;
            var deletedBoundVariables =
                await _obdenixDatabase.MqttVariableRepository.GetBoundMqttVariablesByListNameAsync(name, userGroupKey);

            foreach (var boundVariable in deletedBoundVariables)
            {
                await _obdenixDatabase.MqttVariableRepository.UnbindVariable(boundVariable.MqttVariableId);
            }
            // A single save persists all unbind changes together, after the loop.
            await _obdenixDatabase.SaveChangesAsync();

            return await ImportUpdateTable(lines, delimiter, name);
        }

        /// <summary>
        /// The first column is always the id. Will throw if the first id is not matching with the datatype.
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="delimiter"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private async Task<List<int>> ImportUpdateTable(List<string> lines, string delimiter, string name)
        {
            try
            {
                var types = new List<Type>();
                var colNames = new List<string>();
                // No schema is passed here, so types and names are read from the existing table
                // structure, without its leading id column.
                await ImportGetColumnTypesAndNames(types, colNames, name);

                var rows = ImportCreateRowsFromCsvFile(lines, types, colNames, delimiter,
                    out var issues);

                // The empty collection is passed as the second row argument, so this call only
                // adds rows and removes none.
                var addedIds = await _obdenixDatabase.SharedVariableListRepository.UpdateTableDataAsync(name, rows, [],
                    _session.UserID);

                await PublishMqttListDataAsync(listName: name, addedIds: addedIds);

                return issues;
            }
            catch (Exception e)
            {
                // Rethrown unchanged. The outer import handler turns the exception into an error
                // response.
                throw;
            }
        }

        /// <summary>
        /// Publishes shared variable list data changes to the configured MQTT data exchange target.
        /// No-ops when no target is configured.
        /// Best-effort: exceptions are logged and swallowed to keep import endpoints resilient.
        /// </summary>
        /// <param name="addedIds">DataTable IDs of newly inserted rows, published as INSERT.</param>
        /// <param name="rows">Pre-built rows to publish directly as UPDATE. When set, <paramref name="listId"/> or <paramref name="listName"/> must be provided.</param>
        /// <param name="listId">Shared variable list ID. Must be provided when <paramref name="rows"/> is set without <paramref name="listName"/>.</param>
        /// <param name="listName">Shared variable list name. Must be provided when <paramref name="rows"/> is set without <paramref name="listId"/>.</param>
        /// <param name="deletedRowIds">Array of row DataTable IDs that were deleted, published as DELETE.</param>
        /// <param name="updatedIds">DataTable IDs of updated rows</param>
        /// <param name="action">Optional action to execute</param>
        private async Task PublishMqttListDataAsync(List<long>? addedIds = null,
            Dictionary<long, List<SharedVariableListDataRowItemModel>>? rows = null, int? listId = null,
            string? listName = null, int[]? deletedRowIds = null, List<long>? updatedIds = null,
            MqttDataExchangeAction? action = null, (ObdenixHUBDataInstructionSet instructionSet, List<(string, int)>? insertedIds)? instructionSet = null)
        {
            // Only the Host project publishes. Every other project type returns before any
            // database or broker call.
            if (ApplicationContext.CurrentProject != ProjectType.Host)
                return;

            var updatedListId = listId;
            var updatedListName = listName;

            try
            {
                // The per-list part runs only when the caller identified a list. The
                // instruction-set part below is independent of it.
                if (listName is not null || listId.HasValue)
                {
                    // Check if any target list is connected to something
                    if (updatedListId != null && !await _mqttDataExchangeService.CheckConnectionAsync(MqttDataExchangeEntityType.List, updatedListId.Value))
                        return;

                    if (listName != null)
                    {
                        var list = await _obdenixDatabase.SharedVariableListRepository
                            .GetSharedVariableListByNameAsync(listName);
                        if (list == null)
                            return;

                        // List connected to something, don't break here, so the INSERT/UPDATE operations will also executed!
                        if (updatedListId == null && !await _mqttDataExchangeService.CheckConnectionAsync(MqttDataExchangeEntityType.List, list.Value))
                            return;

                        // From here on both id and name are resolved, which the null-forgiving
                        // uses below rely on.
                        updatedListId = list.Value;
                    }
                    else
                    {
                        var list = await _obdenixDatabase.SharedVariableListRepository
                            .GetSharedVariableListAsync(listId!.Value);
                        if (list is null)
                            return;
                        updatedListName = list.Name;
                    }

                    // DELETE message for removed rows — MUST be published first so consumers remove rows
                    // before receiving any subsequent INSERT/UPDATE messages for the same list.
                    if (deletedRowIds is { Length: > 0 })
                    {
                        // Deleted ids are sent in chunks of 1000 per message. For example, 2500
                        // ids produce messages of 1000, 1000 and 500.
                        for (int offset = 0; offset < deletedRowIds.Length; offset += 1000)
                        {
                            var deletedJson = JsonConvert.SerializeObject(
                                deletedRowIds.Skip(offset).Take(1000).ToArray());
#pragma warning disable CS0618
                            await _mqttDataExchangeService.PublishListChangesAsync(
                                updatedListId!.Value,
                                updatedListName!,
                                MqttDataExchangeAction.Delete,
                                deletedJson);
#pragma warning restore CS0618
                        }
                    }

                    // Row-level INSERT/UPDATE. Rows must already be in the wire shape
                    // (SharedVariableListData.Rows of Dictionary<string,object>). Drops MqttReservedFields.RowId
                    // as the broker uses Mqtt v5 userProps for the row id.
                    if (addedIds is { Count: > 0 })
                    {
                        // Fetch only the newly-added rows from the DataTable.
                        // addedIds contains DataTable IDs (long), not local table row IDs.
                        var freshData = await _obdenixDatabase.SharedVariableListRepository
                            .GetDataTableAsync(updatedListName!, addedIds);
                        // The rows are read back from the database after the write, so the payload
                        // reflects stored values, including generated ids.
                        var addedJson = JsonConvert.SerializeObject(freshData);
                        await _mqttDataExchangeService.PublishListChangesAsync(
                            updatedListId!.Value,
                            updatedListName!,
                            MqttDataExchangeAction.Add,
                            addedJson);
                    }
                    if (updatedIds is { Count: > 0 })
                    {
                        // Fetch only the updated rows from the DataTable.
                        var freshData = await _obdenixDatabase.SharedVariableListRepository
                            .GetDataTableAsync(updatedListName!, updatedIds);
                        var updatedJson = JsonConvert.SerializeObject(freshData);
                        await _mqttDataExchangeService.PublishListChangesAsync(
                            updatedListId!.Value,
                            updatedListName!,
                            MqttDataExchangeAction.Update,
                            updatedJson);
                    }
                    if (rows != null && rows.Count > 0)
                    {
                        // Rows whose only item is the row id carry no data and are dropped before
                        // mapping.
                        var serializedRows = rows
                            .Where(r => r.Value.Any(i => i.ColumnName != MqttReservedFields.RowId))
                            .Select(r =>
                            {
                                var dict = r.Value
                                    .ToDictionary(i => i.ColumnName, i => i.Value);
                                // SharedVariableListRepository stores rows as Dictionary<string, string> with the integer
                                // DataTable primary key under MqttReservedFields.RowId. Strip it from the data payload (we
                                // surface the cell id over an MQTT v5 user property in the connector) and remap it to the
                                // canonical PK alias the connector expects, while keeping the local list id around for the
                                // user property.
                                if (dict.Remove(MqttReservedFields.RowId, out var idValue))
                                {
                                    var localId = Convert.ToString(idValue) ?? string.Empty;
                                    dict[SharedVarChangeResolver.DefaultPk] = localId;
                                    if (!string.IsNullOrEmpty(localId))
                                        dict[MqttReservedFields.RowId] = localId;
                                }
                                return dict;
                            })
                            .ToList();

                        // When every row was filtered out, no empty UPDATE message is sent.
                        if (serializedRows.Count > 0)
                        {
                            var json = JsonConvert.SerializeObject(serializedRows);
                            await _mqttDataExchangeService.PublishListChangesAsync(
                                updatedListId!.Value,
                                updatedListName!,
                                MqttDataExchangeAction.Update,
                                json);
                        }
                    }
                    if (action == MqttDataExchangeAction.ScriptExecute)
                    {
                        await _mqttDataExchangeService.PublishListChangesAsync(
                            updatedListId!.Value,
                            updatedListName!,
                            MqttDataExchangeAction.ScriptExecute);
                    }
                }

                // Instruction sets come from pipe batches and name their lists per instruction, so
                // each list is resolved and checked separately.
                if (instructionSet.HasValue)
                {
                    if (instructionSet.Value.insertedIds is { Count: > 0 })
                    {
                        foreach (var addedIdsGroup in instructionSet.Value.insertedIds.GroupBy(x => x.Item1))
                        {
                            var list = await _obdenixDatabase.SharedVariableListRepository
                                .GetSharedVariableListByNameAsync(addedIdsGroup.Key);
                            if (list != null)
                            {
                                // An unconnected list returns from the whole method, so later
                                // groups in the same batch are not published either.
                                if (!await _mqttDataExchangeService.CheckConnectionAsync(MqttDataExchangeEntityType.List, list.Value))
                                    return;

                                var freshData = await _obdenixDatabase.SharedVariableListRepository
                                    .GetDataTableAsync(addedIdsGroup.Key, addedIdsGroup.Select(x => (long)x.Item2).ToList());
                                var json = JsonConvert.SerializeObject(freshData);
                                await _mqttDataExchangeService.PublishListChangesAsync(
                                    list.Value,
                                    addedIdsGroup.Key,
                                    MqttDataExchangeAction.Add,
                                    json);
                            }
                        }
                    }

                    foreach (var listInstructionGroup in instructionSet.Value.instructionSet.ListInstructions.GroupBy(x => x.DataSourceName))
                    {
                        var list = await _obdenixDatabase.SharedVariableListRepository
                            .GetSharedVariableListByNameAsync(listInstructionGroup.Key);

                        if (list != null)
                        {
                            // As above, returning here skips all remaining list groups, not just
                            // this one.
                            if (!await _mqttDataExchangeService.CheckConnectionAsync(MqttDataExchangeEntityType.List, list.Value))
                                return;

                            // DELETE messages for removed rows
                            var deleteInstructions = listInstructionGroup.Where(x => x.OpCode == ObdenixHUBDataListInstructionType.Delete).ToList();
                            // Within each list, DELETE is published before INSERT/UPDATE so
                            // consumers remove rows before receiving changes for that list.
                            if (deleteInstructions.Count > 0)
                            {
                                var deletedJson = JsonConvert.SerializeObject(deleteInstructions.Select(x => x.LineNumber));
                                await _mqttDataExchangeService.PublishListChangesAsync(
                                    list.Value,
                                    listInstructionGroup.Key,
                                    MqttDataExchangeAction.Delete,
                                    deletedJson);
                            }

                            // INSERT / UPDATE messages for new or changed rows
                            var updatedInstructions = listInstructionGroup.Where(x => x.OpCode is ObdenixHUBDataListInstructionType.Insert or ObdenixHUBDataListInstructionType.Update).ToList();
                            if (updatedInstructions.Count > 0)
                            {
                                var freshData = await _obdenixDatabase.SharedVariableListRepository
                                    .GetDataTableAsync(listInstructionGroup.Key, updatedInstructions.Select(x => x.LineNumber).ToList());
                                var updatedJson = JsonConvert.SerializeObject(freshData);
                                await _mqttDataExchangeService.PublishListChangesAsync(
                                    list.Value,
                                    listInstructionGroup.Key,
                                    MqttDataExchangeAction.Update,
                                    updatedJson);
                            }

                            // ScriptExecute status message
                            if (listInstructionGroup.Any(x => x.OpCode == ObdenixHUBDataListInstructionType.EXECUTESCRIPT))
                            {
                                await _mqttDataExchangeService.PublishListChangesAsync(
                                    list.Value,
                                    listInstructionGroup.Key,
                                    MqttDataExchangeAction.ScriptExecute);
                            }
                        }
                    }
                    // Returns explicitly so nothing after the instruction-set handling runs.
                    return;
                }
            }
            catch (Exception ex)
            {
                // Swallow — MQTT publish failures must not break the caller.
                Serilog.Log.Warning(ex, "Failed to publish MQTT data exchange for list {ListId}", updatedListId);
            }
        }

        /// <summary>
        /// Publishes MQTT list data for a batch-processed set of Redis pipe commands.
        /// </summary>
        /// <param name="instructionSet">The instruction set collected from the batch.</param>
        /// <param name="insertedRecordIds">IDs of records inserted in this batch (from AddListItemsAsync).</param>
        public async Task PublishListChangesFromPipeAsync(
            ObdenixHUBDataInstructionSet instructionSet,
            List<(string, int)> insertedRecordIds)
        {
            // Broker publishing runs first and swallows its own errors, so the SignalR
            // notification below is still sent when publishing fails.
            await PublishMqttListDataAsync(instructionSet: (instructionSet, insertedRecordIds));

            var affectedLists = await _obdenixDatabase.SharedVariableListRepository
                .GetSharedVariableListsByNamesAsync(instructionSet.ListInstructions.Select(i => i.DataSourceName).ToArray());

            await _signalrNotificationService.SendListUpdatedNotificationAsync(
                instructionSet.ListInstructions,
                affectedLists);
        }

        /// <summary>
        /// Imports a shared variable list from a stream and a filetype.
        /// </summary>
        /// <param name="fileStream">Stream to read data from</param>
        /// <param name="filetype">Type of file. CSV: "text/csv", Plain text string: "application/vnd.ms-excel"</param>
        /// <param name="name">Name of the shared variable list</param>
        /// <param name="delimiter">Delimiter of colunms for csv imports</param>
        /// <param name="mode">If set to "overwrite", the current rows are deleted. If "append", new rows
        /// are added to the already existing ones. If set to "create", a new list with the specified
        /// name will be created.</param>
        /// <returns>The ID of the newly created list.</returns>
        public async Task<ResponseResult> ImportSharedVariableListData(Stream fileStream, string filetype,
            string name, string delimiter, string mode)
        {
            try
            {
                // The file type string is only checked against this allow list. The content is
                // parsed the same way for all three types.
                if (filetype != "text/csv" && filetype != "application/vnd.ms-excel" && filetype != "text/plain")
                {
                    return new ResponseResult("Filetype not supported. Please upload csv or txt file.", null);
                }
                if (!IsValidSqlIdentifierName(name))
                {
                    return new ResponseResult("The list name contains invalid characters or is too long. It must be 128 characters or fewer and must not contain '[', ']', or a single quote (').", null);
                }
                // The whitespace rule applies only when creating. Append and overwrite address an
                // existing name as given.
                if (mode == "create" && ContainsWhitespace(name))
                {
                    return new ResponseResult(GetListNameWhitespaceError(name), null);
                }
                using var reader = new StreamReader(fileStream);
                // Lines are split on "\n" only. A trailing "\r" from CRLF files stays in each line
                // and is trimmed later where lines are parsed.
                var lines = (await reader.ReadToEndAsync()).Split("\n").ToList();
                List<int> issues;

                // Each mode removes the title row itself, so the lines must reach them unmodified.
                switch (mode)
                {
                    case "overwrite":
                        issues = await ImportOverwriteSharedVariableList(lines, delimiter, name);
                        break;
                    case "append":
                        issues = await ImportAppendSharedVariableList(lines, delimiter, name);
                        break;
                    case "create":
                        issues = await ImportCreateSharedVariableList(lines, delimiter, name);
                        break;
                    default:
                        return new ResponseResult(null, new List<string> { "Invalid import mode." });
                }

                // The id is looked up by name after the import. -1 signals that no list of this
                // user carries that name.
                var list = (await _obdenixDatabase.SharedVariableListRepository
                    .GetUserSharedVariableListsAsync(_session.UserID)).FirstOrDefault(l => l.Name == name);

                var response = new SharedVariableListImportResponse
                {
                    SharedVariableListId = list?.SharedVariableListId ?? -1,
                    Issues = issues
                };

                return new ResponseResult<SharedVariableListImportResponse>(null, null, response);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e.Message);
                return new ResponseResult(null, new List<string> { e.Message });
            }
        }

        private async Task ImportGetColumnTypesAndNames(List<Type> types,
            List<string> colNames, string name, List<SharedVariableListSchemaColumnData>? columns = null)
        {
            if (columns != null)
            {
                foreach (var column in columns)
                {
                    // Decimal columns map to double, which is the type the row builder must parse
                    // for them.
                    types.Add(column.Type switch
                    {
                        SharedVariableListColumnTypeEnum.String => typeof(string),
                        SharedVariableListColumnTypeEnum.Boolean => typeof(bool),
                        SharedVariableListColumnTypeEnum.Number => typeof(double),
                        _ => throw new ArgumentOutOfRangeException()
                    });
                    colNames.Add(column.Name);
                }
            }
            else
            {
                var originalDataTable = await _obdenixDatabase.SharedVariableListRepository
                    .GetDataTableStructureAsync(name, _session.UserID, true);
                foreach (DataColumn originalDataTableColumn in originalDataTable.Columns)
                {
                    types.Add(originalDataTableColumn.DataType);
                    colNames.Add(originalDataTableColumn.ColumnName);
                }

                // The first table column is the row id, which import files do not carry, so it is
                // dropped from both lists in step.
                types.RemoveAt(0);
                colNames.RemoveAt(0);
            }
        }

        /// <summary>
        /// Creates a new empty list from the first row of the csv, which is used as the title row. The column types are determined from the second row.
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        private Dictionary<string, SharedVariableListColumnTypeEnum> ImportCreateListFormCsvFile(List<string> lines, string delimiter)
        {
            // Types are detected from the second line, so a title row alone is rejected.
            if (lines.Count < 2)
            {
                throw new InvalidOperationException("The import file must contain a column title row and at least one data row.");
            }

            // Both lines are trimmed of a trailing "\r" because the caller splits on "\n" only.
            var columnNames = ParseCsvLine(lines[0].TrimEnd('\r'), delimiter)
                .Select(UnescapeCsvValue).ToList();
            var firstRow = ParseCsvLine(lines[1].TrimEnd('\r'), delimiter);

            var normalizedColumnNames = ValidateAndNormalizeImportedColumnTitles(columnNames);

            Dictionary<string, SharedVariableListColumnTypeEnum> colDict = new Dictionary<string, SharedVariableListColumnTypeEnum>();

            // Every title needs a value in the first data row, because types are detected from
            // that row alone.
            if (normalizedColumnNames.Count == firstRow.Count)
            {
                for (int i = 0; i < firstRow.Count; i++)
                {
                    var cell = UnescapeCsvValue(firstRow[i]);
                    // The order matters. "true"/"false" become Bool before the numeric checks, and
                    // a value that parses neither way falls through to Text.
                    if (bool.TryParse(cell, out var _))
                    {
                        colDict.Add(normalizedColumnNames[i], SharedVariableListColumnTypeEnum.Boolean);
                        continue;
                    }
                    if (double.TryParse(cell, _pointSeparator, out var _))
                    {
                        colDict.Add(normalizedColumnNames[i], SharedVariableListColumnTypeEnum.Number);
                        continue;
                    }
                    // The comma-separator attempt lets values such as "1,5" become Decimal when
                    // the point-separator parse fails.
                    if (double.TryParse(cell, _commaSeparator, out var _))
                    {
                        colDict.Add(normalizedColumnNames[i], SharedVariableListColumnTypeEnum.Number);
                        continue;
                    }

                    // Duplicate normalized titles make Add throw.
                    colDict.Add(normalizedColumnNames[i], SharedVariableListColumnTypeEnum.String);
                }
            }
            else
            {
                throw new Exception("Name and data column count mismatch");
            }

            return colDict;
        }
    }
}
