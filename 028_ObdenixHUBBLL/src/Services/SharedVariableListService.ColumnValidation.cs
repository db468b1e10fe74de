/*
 * Deletes variable lists in bulk, checks list and column definitions before they are saved, maps
 * column save requests to schema and data models, decides when a list group row can be removed,
 * and loads one page of a list's data for the session user. The validators return an error text or
 * result, and null means the input passed. The mappers turn each column's validation settings into
 * a type name, a JSON payload and, for Hub List validation, a separate list ID and column name.
 * Loading data makes a second attempt after clearing the user's stored filters and column
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using MediatR;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.Extensions;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using SharedVariableListDataResponse = Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.SharedVariableListDataResponse;

namespace Obdenix.HUB.BLL.Services
{
    public partial class SharedVariableListService : ISharedVariableListService
    {
        /// <summary>
        /// Request-level problems (no IDs, too many IDs) return an error result. After that, every
        /// distinct ID gets its own outcome and the call returns data even if every deletion
        /// failed. Each deletion goes through DeleteVariableList, one ID at a time.
        /// </summary>
        public async Task<ResponseResult<List<BulkListOperationOutcome>>> DeleteVariableListsAsync(
            BulkDeleteVariableListsRequest request)
        {
            // The limit is checked on the raw IDs before duplicates are removed, so three entries
            // for the same list count as three. A null Lists collection yields a null ID list and
            // the "No lists specified." error.
            var validationError = ValidateBulkListIds(request.Lists?.Select(l => l.SharedVariableListID).ToList());

            if (!string.IsNullOrEmpty(validationError))
                return new ResponseResult<List<BulkListOperationOutcome>>(validationError);

            var outcomes = new List<BulkListOperationOutcome>();
            // Distinct keeps first-seen order, so outcomes follow request order with one outcome
            // per list.
            var uniqueListIds = request.Lists.Select(l => l.SharedVariableListID).Distinct().ToList();

            for (var i = 0; i < uniqueListIds.Count; i++)
            {
                // The lookup takes the session user's ID. A null result adds a failed outcome and
                // the loop moves on to the next ID instead of stopping.
                var listModel = await _obdenixDatabase.SharedVariableListRepository.GetUserSharedVariableListAsync(
                    uniqueListIds[i],
                    _session.UserID);

                if (listModel == null)
                {
                    outcomes.Add(new BulkListOperationOutcome
                    {
                        SharedVariableListID = uniqueListIds[i],
                        Success = false,
                        Error = ResourcesHelper.GetValue("_General_TheVariableListCouldNotBeFound")
                    });

                    continue;
                }

                // If duplicate entries carry different ExistingSharedVariableGroupId values, the
                // first entry for that ID supplies the group ID.
                var deleteResult = await DeleteVariableList(new SharedVariableListBaseRequest
                {
                    SharedVariableListID = uniqueListIds[i],
                    ExistingSharedVariableGroupId = request.Lists.First(l => l.SharedVariableListID == uniqueListIds[i]).ExistingSharedVariableGroupId
                }).ConfigureAwait(false);

                // Several errors from one deletion are joined with ", " into a single Error
                // string.
                outcomes.Add(new BulkListOperationOutcome
                {
                    SharedVariableListID = uniqueListIds[i],
                    Success = !deleteResult.HasErrors,
                    Error = !deleteResult.HasErrors
                        ? null
                        : string.Join(", ", deleteResult.Errors)
                });
            }

            return new ResponseResult<List<BulkListOperationOutcome>>(data: outcomes);
        }

        /// <summary>
        /// Returns null when the IDs are acceptable, otherwise the first message that applies. An
        /// empty collection is treated the same as null.
        /// </summary>
        private static string ValidateBulkListIds(IReadOnlyCollection<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return "No lists specified.";

            if (ids.Count > MaxBulkListOperationCount)
                return $"Too many lists in one request (maximum {MaxBulkListOperationCount}).";

            return null;
        }

        /// <summary>
        /// Removes the group row only when no user-group rights row references it any more. So it
        /// must run after the last rights row has been removed, or it does nothing.
        /// </summary>
        private async Task DeleteSharedVariableListGroupIfLastList(int sharedVariableListGroupId)
        {
            var sharedVariableListGroupRepository = _obdenixDatabase.SharedVariableListGroupRepository;
            var userGroupSharedVariableListRepository = _obdenixDatabase.UserGroupSharedVariableListRepository;
            var anyRightsOnGroup = await userGroupSharedVariableListRepository
                .AnyAsync(x => x.SharedVariableListGroupId == sharedVariableListGroupId);

            if (!anyRightsOnGroup)
            {
                // Once no user rights reference the group, remove the logical group row so it is hidden from users.
                var group =
                    await sharedVariableListGroupRepository.FirstOrDefaultAsync(x =>
                        x.SharedVariableListGroupId == sharedVariableListGroupId);

                if (group != null)
                {

                    sharedVariableListGroupRepository.Remove(group);

                    // Changes are saved only when the group row was actually found and removed.
                    await _obdenixDatabase.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Returns null on success or a result carrying the first failed rule. Rules run in a fixed
        /// order: name present, name accepted as an SQL identifier, at least one column, every
        /// column named, no reserved ID column, no dots, identifier rules, title rules, no
        /// duplicates, complete Hub List settings.
        /// </summary>
        private ResponseResult ValidateListColumns(string name, List<SharedVariableListPropertiesColumnSaveRequest> columns)
        {
            if (string.IsNullOrEmpty(name))
            {
                return new ResponseResult(ResourcesHelper.GetValue(
                    "_General_TheNameIsRequired"));
            }

            if (!IsValidSqlIdentifierName(name))
            {
                return new ResponseResult(
                    "The list name contains invalid characters or is too long. " +
                    "It must be 128 characters or fewer and must not contain '[', ']', or a single quote (').");
            }

            if (columns == null || !columns.Any())
            {
                return new ResponseResult(
                    ResourcesHelper.GetValue(
                            "SharedVariableListControllerHandler_AtLeastOneColumnShouldBeSpecified"));
            }

            // This must come before the checks below, which call Equals and Contains on each name
            // and would throw on a null name.
            if (columns.Any(p => string.IsNullOrEmpty(p.Name)))
            {
                return new ResponseResult(
                    ResourcesHelper.GetValue(
                            "SharedVariableListControllerHandler_ColumnNameShouldBeDefined"));
            }

            // The comparison ignores case, so "id" and "Id" are also rejected.
            if (columns.Any(p => p.Name.Equals("ID", StringComparison.OrdinalIgnoreCase)))
            {
                return new ResponseResult(
                    ResourcesHelper.GetValue(
                            "SharedVariableListControllerHandler_TheIDColumnIsReservedByVariableListsTablePleaseChooseAnotherColumnName"));
            }

            if (columns.Any(p => p.Name.Contains('.')))
            {
                return new ResponseResult(
                    "Column names cannot contain a dot ('.') symbol.");
            }

            var invalidListNameColumn = columns.FirstOrDefault(p => !IsValidSqlIdentifierName(p.Name));
            if (invalidListNameColumn != null)
            {
                return new ResponseResult(
                    $"The column name '{invalidListNameColumn.Name}' contains invalid characters or is too long. " +
                    "It must be 128 characters or fewer and must not contain '[', ']', or a single quote (').");
            }

            // The stricter title rules apply only to new columns (no OriginalName) or renamed ones
            // (OriginalName differs from Name). An existing column saved under its unchanged name
            // skips them. On a match, the error text is computed again for the first offending
            // column.
            var titleError = columns
                .FirstOrDefault(p => (string.IsNullOrEmpty(p.OriginalName) || p.OriginalName != p.Name) &&
                                     GetColumnTitleError(p.Name) != null);
            if (titleError != null)
            {
                return new ResponseResult(GetColumnTitleError(titleError.Name));
            }

            // Grouping ignores case, so "Amount" and "amount" count as duplicates, and the message
            // shows the first-seen spelling.
            var duplicateGroup = columns
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault(g => g.Count() > 1);
            if (duplicateGroup != null)
            {
                return new ResponseResult(GetDuplicateColumnTitleError(duplicateGroup.Key));
            }

            // Only Hub List validation needs extra checks. It must name both a list ID and a
            // non-blank column name.
            foreach (var column in columns.Where(c =>
                         c.Validation?.ValidationType == ColumnValidationType.HubList))
            {
                var hubListValidation = column.Validation.HubListValidation;
                // The property pattern is false for a null HubListValidation as well as for a
                // missing list ID.
                var hasList = hubListValidation is { ValidationListId: not null };
                var hasColumnName = hubListValidation != null && !string.IsNullOrWhiteSpace(hubListValidation.ValidationListColumnName);

                if (!hasList || !hasColumnName)
                {
                    return new ResponseResult(
                        $"Hub List validation for column '{column.Name}' requires both a list and a column to be selected.");
                }
            }

            return null;
        }

        private static bool IsValidSqlIdentifierName(string name)
        {
            // The actual identifier rules live in DataTableHelper; this wrapper adds no checks of
            // its own.
            return DataTableHelper.IsValidSqlIdentifierName(name);
        }

        private static string GetColumnTitleError(string columnTitle)
        {
            // Uses the checked title as the displayed title too.
            return GetColumnTitleError(columnTitle, columnTitle);
        }

        /// <summary>
        /// Checks run in order: blank, reserved ID (any case), longer than 128 characters, then
        /// DataTableHelper's title rule. The first failure's message is returned, with displayTitle
        /// shown in the length and format messages.
        /// </summary>
        private static string GetColumnTitleError(string columnTitle, string displayTitle)
        {
            if (string.IsNullOrWhiteSpace(columnTitle))
            {
                return ResourcesHelper.GetValue(
                    "SharedVariableListControllerHandler_ColumnNameShouldBeDefined");
            }

            if (columnTitle.Equals("ID", StringComparison.OrdinalIgnoreCase))
            {
                return ResourcesHelper.GetValue(
                    "SharedVariableListControllerHandler_TheIDColumnIsReservedByVariableListsTablePleaseChooseAnotherColumnName");
            }

            // A 128-character name passes this check; a 129-character name fails it.
            if (columnTitle.Length > 128)
            {
                return $"The column name '{displayTitle}' is too long. Column names must be 128 characters or fewer.";
            }

            if (!DataTableHelper.IsValidListColumnTitle(columnTitle))
            {
                return
                    $"The column name '{displayTitle}' is not supported. " +
                    "Column names may only contain letters (a-z, A-Z), digits, and underscores, and must not start with a digit.";
            }

            return null;
        }

        private static string GetDuplicateColumnTitleError(string columnTitle)
        {
            return $"The column name '{columnTitle}' is used more than once. Column names must be unique.";
        }

        private static bool ContainsWhitespace(string value)
        {
            // A null value counts as containing no whitespace.
            return value != null && value.Any(char.IsWhiteSpace);
        }

        private static string GetListNameWhitespaceError(string name)
        {
            return $"The list name '{name}' cannot contain spaces.";
        }

        /// <summary>
        /// Each whitespace character is replaced on its own. For example, "Total  Cost" with two
        /// spaces becomes "Total__Cost". Null, empty, or whitespace-free titles come back
        /// unchanged.
        /// </summary>
        private static string ReplaceWhitespaceWithUnderscore(string columnTitle)
        {
            if (string.IsNullOrEmpty(columnTitle) || !ContainsWhitespace(columnTitle))
            {
                return columnTitle;
            }

            return new string(columnTitle.Select(c => char.IsWhiteSpace(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Returns the lower-case validation type name, the JSON validation payload, and, only for
        /// Hub List, the referenced list ID and column name. For other types the last two stay
        /// null.
        /// </summary>
        private static (string, string, int?, string) GetValidationValue(ColumnValidation columnValidation)
        {
            // For example, ColumnValidationType.Number becomes "number".
            var validationType = columnValidation.ValidationType.ToString().ToLowerInvariant();
            string validation;
            int? validationListId = null;
            string validationListColumnName = null;

            switch (columnValidation.ValidationType)
            {
                case ColumnValidationType.Regex:
                    // Newtonsoft.Json serializes a null RegexValidation as the text "null" rather
                    // than failing; the same holds for the Number and List branches.
                    validation = JsonConvert.SerializeObject(columnValidation.RegexValidation);
                    break;
                case ColumnValidationType.Number:
                    validation = JsonConvert.SerializeObject(columnValidation.NumberValidation);
                    break;
                case ColumnValidationType.List:
                    validation = JsonConvert.SerializeObject(columnValidation.ListValidation);
                    break;
                case ColumnValidationType.HubList:
                    // Serialize only AllowEmptyValues — ValidationListId and ValidationListColumnName
                    // are stored as dedicated DB columns so reference integrity can be enforced.
                    validation = JsonConvert.SerializeObject(new { AllowEmptyValues = columnValidation.HubListValidation?.AllowEmptyValues ?? false });
                    // A null HubListValidation leaves the list ID and column name null and
                    // AllowEmptyValues false, giving {"AllowEmptyValues":false}.
                    validationListId = columnValidation.HubListValidation?.ValidationListId;
                    validationListColumnName = columnValidation.HubListValidation?.ValidationListColumnName;
                    break;
                default:
                    // Any validation type outside these four throws, and the exception leaves
                    // whichever mapper called this method.
                    throw new ArgumentOutOfRangeException();
            }
            return (validationType, validation, validationListId, validationListColumnName);
        }

        /// <summary>
        /// Column types are parsed case-insensitively, so "text" and "Text" give the same enum
        /// value. A null or unrecognised type string throws and stops the whole mapping. Columns
        /// without validation keep null validation fields.
        /// </summary>
        private static List<SharedVariableListSchemaColumnData>
            MapToSchemaColumns(List<SharedVariableListPropertiesColumnSaveRequest> columns)

        {
            var schemaColumns = new List<SharedVariableListSchemaColumnData>();

            foreach (var col in columns)
            {
                var schemaData = new SharedVariableListSchemaColumnData
                {
                    Name = col.Name,
                    Type = (SharedVariableListColumnTypeEnum)Enum.Parse(
                        typeof(SharedVariableListColumnTypeEnum),
                        col.Type,
                        true),
                    MaxLength = col.MaxLength,
                    DefaultValue = col.DefaultValue
                };

                if (col.Validation != null)
                {
                    var validationInfo = GetValidationValue(col.Validation);
                    schemaData.ValidationType = validationInfo.Item1;
                    schemaData.ValidationValue = validationInfo.Item2;
                    schemaData.ValidationListId = validationInfo.Item3;
                    schemaData.ValidationListColumnName = validationInfo.Item4;
                }

                schemaColumns.Add(schemaData);
            }

            return schemaColumns;
        }

        /// <summary>
        /// Same mapping as MapToSchemaColumns, but the data model also carries OriginalName, which
        /// the schema mapping leaves out.
        /// </summary>
        private static List<SharedVariableListDataColumnModel>
            MapToDataColumnModels(List<SharedVariableListPropertiesColumnSaveRequest> columns)

        {
            var modelDataColumns = new List<SharedVariableListDataColumnModel>();

            foreach (var col in columns)
            {
                var dataModel = new SharedVariableListDataColumnModel
                {
                    Type = (SharedVariableListColumnTypeEnum)Enum.Parse(
                        typeof(SharedVariableListColumnTypeEnum),
                        col.Type,
                        true),
                    Name = col.Name,
                    OriginalName = col.OriginalName,
                    MaxLength = col.MaxLength,
                    DefaultValue = col.DefaultValue
                };

                if (col.Validation != null)
                {
                    var validationInfo = GetValidationValue(col.Validation);
                    dataModel.ValidationType = validationInfo.Item1;
                    dataModel.ValidationValue = validationInfo.Item2;
                    dataModel.ValidationListId = validationInfo.Item3;
                    dataModel.ValidationListColumnName = validationInfo.Item4;
                }

                modelDataColumns.Add(dataModel);
            }

            return modelDataColumns;
        }

        /// <summary>
        /// True only when at most one rights row still references the group and the group row
        /// exists. This is meant to be checked while the last rights row is still in place, unlike
        /// DeleteSharedVariableListGroupIfLastList, which requires zero.
        /// </summary>
        private async Task<bool> ShouldDeleteGroup(int sharedVariableListGroupId)
        {
            var userGroupSharedVariableListRepository = _obdenixDatabase.UserGroupSharedVariableListRepository;
            var groupRepo = _obdenixDatabase.SharedVariableListGroupRepository;
            return (await userGroupSharedVariableListRepository
                    .CountAsync(x => x.SharedVariableListGroupId == sharedVariableListGroupId) <= 1)
                && (await groupRepo.FirstOrDefaultAsync(x => x.SharedVariableListGroupId
                    == sharedVariableListGroupId) != null);
        }

        /// <summary>
        /// Loads the list for the session user, its schema and the user's column settings, then one
        /// page of rows with stored filters and sorting. Default values come from the schema. A
        /// missing list returns the not-found message, and any exception becomes a logged generic
        /// failure.
        /// </summary>
        public async Task<ResponseResult> GetVariableListDataAsync(
            SharedVariableListGetDataRequest getParam)
        {
            try
            {
                // If SharedVariableListID is null, reading Value throws, and the outer catch turns
                // that into the generic failure message.
                var dbModel = await _obdenixDatabase.SharedVariableListRepository.GetUserSharedVariableListAsync(
                    getParam.SharedVariableListID!.Value,
                    _session.UserID);

                var schemaInfo = dbModel == null
                    ? null
                    : await _obdenixDatabase.SharedVariableListRepository.GetVariableListSchemaDataAsync(
                        dbModel.SharedVariableListId);

                // Column settings are read even when the list was not found; they are only used
                // when it was.
                var columnSettings = await _obdenixDatabase.SharedVariableListColumnUserSettingRepository
                    .GetColumnUserSettingsAsync(
                        getParam.SharedVariableListID!.Value,
                        _session.UserID);

                SharedVariableListDataResponse columnsAndValuesResult = null;

                if (dbModel != null)
                {
                    List<Tuple<string, bool>> sortedColumns = null;

                    Tuple<DataTable, int, Dictionary<string, List<object>>> dataTableResult = null;
                    // The loop makes at most two attempts: if the first load throws, stored
                    // filters and column settings are cleaned and the query runs once more; a
                    // second failure is rethrown to the outer catch, which logs it and returns the
                    // generic failure message.
                    for (var i = 0; i < 2; i++)
                    {
                        // The sort is rebuilt on each attempt so the retry uses settings reloaded
                        // after cleanup. Negative SortOrder values are left out. For example,
                        // settings A (2), B (-1), C (0) sort by C, then A, each with its stored
                        // direction.
                        sortedColumns = columnSettings
                            .Where(x => x.SortOrder >= 0).OrderBy(x => x.SortOrder)
                            .Select(x => new Tuple<string, bool>(x.ColumnName, x.SortDirection)).ToList();
                        try
                        {
                            dataTableResult = await _obdenixDatabase.SharedVariableListRepository
                                .GetDataTableAsync(
                                    dbModel.Name,
                                    _session.UserID,
                                    getParam.PageSize,
                                    getParam.PageIndex,
                                    getParam.FilterParams,
                                    sortedColumns);

                            break;
                        }
                        catch
                        {
                            if (i == 1)
                            {
                                throw;
                            }

                            Log.Warning("Loading list '" + dbModel.Name + "' failed on first try, clean filters and try again.");
                            var user = await _obdenixDatabase.Users.GetUserAsync(_session.UserID).ConfigureAwait(false);
                            // If the user record cannot be loaded, the user ID as text stands in
                            // for the name in the cleanup call and the log messages.
                            var userName = user?.UserName ?? _session.UserID.ToString();
                            try
                            {
                                // Passing null here, as opposed to a specific value, is what the
                                // filter clean-up call receives for this list and user.
                                await _obdenixDatabase.SharedVariableListUserSettingRepository
                                    .CleanFiltersForUserListAsync(dbModel, _session.UserID, null)
                                    .ConfigureAwait(false);
                                // Settings of columns the list no longer has, a stale sort among
                                // them, are dropped, and the retry sorts by what is left.
                                await _obdenixDatabase.SharedVariableListColumnUserSettingRepository
                                    .CleanRepositoryForUserAsync(_session.UserID, userName).ConfigureAwait(false);
                                columnSettings = await _obdenixDatabase.SharedVariableListColumnUserSettingRepository
                                    .GetColumnUserSettingsAsync(dbModel.SharedVariableListId, _session.UserID);
                            }
                            catch (Exception cleanupException)
                            {
                                // A cleanup failure is only logged. The second attempt still runs,
                                // possibly with the same settings that failed the first time.
                                Log.Warning(cleanupException, $"A problem occurred while deleting invalid filters for user '{userName}' and list '{dbModel.Name}'.");
                            }
                        }
                    }

                    // The loop either breaks after a successful load or rethrows on the second
                    // failure, so dataTableResult is set here.
                    columnsAndValuesResult = new SharedVariableListDataResponse(dataTableResult!.Item1);

                    // Populate default values from schema table
                    foreach (var column in columnsAndValuesResult.Columns)
                    {
                        // The match on Name is exact and case-sensitive. If two schema entries
                        // share a name, SingleOrDefault throws and the outer catch reports a
                        // general failure.
                        column.DefaultValue = schemaInfo?.SingleOrDefault(x => x.Name == column.Name)?.DefaultValue;
                    }

                    // Item2 of the repository result supplies RowsCount.
                    columnsAndValuesResult.RowsCount = dataTableResult.Item2;
                }
                else
                {
                    return new ResponseResult(
                        ResourcesHelper.GetValue(
                            "_General_TheVariableListCouldNotBeFound"));
                }

                return new ResponseResult<SharedVariableListDataResponse>(data: columnsAndValuesResult);
            }
            catch (Exception e)
            {
                // The exception is logged in full, but the caller only receives the generic
                // localized failure message.
                Log.Error(e, e.Message);
                return new ResponseResult(
                    ResourcesHelper.GetValue(
                        "SharedVariableListControllerHandler_GettingSharedVariableListDataIsFailed"));
            }
        }
    }
}
