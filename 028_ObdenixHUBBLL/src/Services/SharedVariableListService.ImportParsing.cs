/*
 * Turns imported CSV content into row models for shared variable lists. Column titles are
 * validated and whitespace-normalized first. Each data line is then split, unescaped and typed per
 * column into string, number or boolean items, keyed by negative row ids, with problem lines
 * reported by their 1-based position. The file also deletes many lists in one request, recording
 * an outcome per list instead of stopping at the first failure. Failed deletions clear the
 * database context's change tracker.
 */
using System.Globalization;
using System.Linq.Expressions;
using PCLCrypto;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.Common.Extensions;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.HUB.Data.Extensions;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Flows.Common;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.BLL.Services;

public partial class SharedVariableListService : ISharedVariableListService
{
    /// <summary>
    /// Returns the titles in input order with whitespace replaced, or throws
    /// InvalidOperationException on the first invalid title or on any case-insensitive collision,
    /// so "Speed" and "speed" also collide.
    /// </summary>
    private static List<string> ValidateAndNormalizeImportedColumnTitles(List<string> rawColumnTitles)
    {
        var normalized = new List<string>(rawColumnTitles.Count);

        foreach (var rawTitle in rawColumnTitles)
        {
            // Blank titles are rejected before replacement, so the error is built from the raw
            // title alone.
            if (string.IsNullOrWhiteSpace(rawTitle))
                throw new InvalidOperationException(GetColumnTitleError(rawTitle));

            var attempt = ReplaceWhitespaceWithUnderscore(rawTitle);
            // Both the replaced and the raw title are passed so the error can refer to what the
            // user typed.
            var error = GetColumnTitleError(attempt, rawTitle);
            if (error != null)
                throw new InvalidOperationException(error);

            normalized.Add(attempt);
        }

        // Native whitespace could have been resolved to the very same title as an underscored one,
        // so duplicates have to be checked after the whitespace replacement.
        var collisionGroup = normalized
            .Select((title, index) => (Title: title, Original: rawColumnTitles[index]))
            .GroupBy(t => t.Title, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(g => g.Count() > 1);

        // Only the first colliding group is reported; for example, "a b" and "a_b" both become
        // "a_b" and form a group of two.
        if (collisionGroup != null)
            throw new InvalidOperationException(GetDuplicateImportColumnTitleError(collisionGroup.ToList()));

        return normalized;
    }

    /// <summary>
    /// Builds the error for an import whose normalized column titles collide.
    /// </summary>
    private static string GetDuplicateImportColumnTitleError(List<(string Title, string Original)> duplicates)
    {
        // Originals are compared ordinally, so "A" and "a" stay distinct here even though they
        // were grouped together case-insensitively.
        var originals = duplicates.Select(d => d.Original).Distinct(StringComparer.Ordinal).ToList();
        // The combined message is used only when several different originals map to one exact
        // title, e.g. 'a b', 'a_b' all become 'a_b'. Repeated identical titles like "x","x", or
        // case-only clashes like "A","a", fall back to the generic error for the first original.
        if (originals.Count > 1 && duplicates.Select(d => d.Title).Distinct(StringComparer.Ordinal).Count() == 1)
        {
            var names = string.Join(", ", originals.Select(t => $"'{t}'"));
            return $"The column names {names} all become '{duplicates[0].Title}'. Column names must be unique.";
        }

        return GetDuplicateColumnTitleError(originals[0]);
    }
    
    /// <summary>
    /// Parses csv files into a dictionary as vanila input for creation of new sharedVariableLists
    /// </summary>
    /// <param name="lines">Lines from csv file</param>
    /// <param name="types">Deserialized types of the received column types</param>
    /// <param name="colNames">Deserialized names of the received columns</param>
    /// <param name="delimiter">delimiter of csv file</param>
    /// <param name="issues">Out parameter of lines in the csv file which could not be serialized</param>
    private Dictionary<long, List<SharedVariableListDataRowItemModel>> ImportCreateRowsFromCsvFile(
        List<string> lines,
        List<Type> types,
        List<string> colNames,
        string delimiter,
        out List<int> issues
        )
    {
        var createRows = new Dictionary<long, List<SharedVariableListDataRowItemModel>>()!;
        
        // The counter is the 1-based line position, blank lines included, and serves both as the
        // row key and as the issue number.
        var counter = 1;
        issues = [];
        foreach (var line in lines)
        {
            var success = true;
            
            // delete line breaks
            var tempLine = line.TrimEnd('\r');
            
            var items = ParseCsvLine(tempLine, delimiter);
            
            // if the received types cannot fit the items count, the line is skipped
            if (types.Count != items.Count)
            {
                // ignores empty lines
                if (!string.IsNullOrWhiteSpace(tempLine))
                {
                    Log.Warning("Number of columns in file does not match number of columns in list row number: {index}", counter);
                    success = false;
                }
            }
            else
            {
                // Items are appended in column order, but a blank or unparsable number or boolean
                // cell adds no item, so a row can hold fewer items than there are columns.
                var templateRow = new List<SharedVariableListDataRowItemModel>();
                // iterates over the items to assign each the column name and its data type
                for (var i = 0; i < items.Count; i++)
                {
                    var val = UnescapeCsvValue(items[i]);
                    
                    // Any column type other than string, double, int or long is treated as
                    // boolean.
                    if (types[i] == typeof(string))
                        success = AddStringItem(templateRow, colNames[i], val) && success;
                    else if (types[i] == typeof(double) || types[i] == typeof(int) || types[i] == typeof(long))
                        success = AddNumberItem(templateRow, colNames[i], val) && success;
                    else success = AddBoolItem(templateRow, colNames[i], val) && success;
                }
                // negativ counter ids won't collide with DB keys when the rows get inserted
                createRows.Add(-counter, templateRow);
            }

            if (!success)
                issues.Add(counter);
                
            // The counter advances for skipped lines too, so row keys can have gaps.
            counter++;
        }

        return createRows;
    }

    /// <summary>
    /// Returns true only when every unescaped cell is exactly "0", "false" or empty; the comparison
    /// is case-sensitive, so "False" or "0.0" return false.
    /// </summary>
    private bool IsStructureLine(string line, string delimiter)
    {
        var items = ParseCsvLine(line.TrimEnd('\r'), delimiter);
        foreach (var item in items)
        {
            var tempItem = UnescapeCsvValue(item);
            if (tempItem is not ("0" or "false" or ""))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Fixed formats keep parsing independent of the server culture; the point format is tried
    /// first, then the comma format, so both "3.25" and "3,25" can yield 3.25.
    /// </summary>
    private static readonly NumberFormatInfo _pointSeparator = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "" };
    private static readonly NumberFormatInfo _commaSeparator = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "" };

    private bool AddStringItem(List<SharedVariableListDataRowItemModel> row, string name, string value)
    {
        row.Add(InitStringItem(name, value));
        return true;
    }

    /// <summary>
    /// Int and long columns are also stored as double. A blank value adds nothing and still counts
    /// as success; a non-blank unparsable value logs a warning and returns false.
    /// </summary>
    private bool AddNumberItem(List<SharedVariableListDataRowItemModel> row, string name, string value)
    {
        if (double.TryParse(value, _pointSeparator, out var doubleVal) ||
            double.TryParse(value, _commaSeparator, out doubleVal))
        {
            row.Add(InitNumberItem(name, doubleVal));
            return true;
        }

        if (!string.IsNullOrWhiteSpace(value))
        {
            Log.Warning($"Value {value} from column {name} does not match datatype number");
            return false;
        }

        return true;
    }

    /// <summary>
    /// bool.TryParse accepts only "true" or "false", ignoring case, so "1" or "yes" fail as
    /// non-blank values.
    /// </summary>
    private bool AddBoolItem(List<SharedVariableListDataRowItemModel> row, string name, string value)
    {
        if (bool.TryParse(value, out bool boolVal))
        {
            row.Add(InitBoolItem(name, boolVal));
            return true;
        }
        if (!string.IsNullOrWhiteSpace(value))
        {
            Log.Warning($"Value: {value} from column {name} does not match datatype boolean");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each Init method wraps the value in a JValue and tags it with the column type enum that
    /// matches the Add method calling it.
    /// </summary>
    private SharedVariableListDataRowItemModel InitStringItem(string name, string value)
    {
        return new SharedVariableListDataRowItemModel
        {
            ColumnName = name,
            Value = new JValue(value),
            Type = SharedVariableListColumnTypeEnum.String,
        };
    }

    private SharedVariableListDataRowItemModel InitNumberItem(string name, double value)
    {
        return new SharedVariableListDataRowItemModel
        {
            ColumnName = name,
            Value = new JValue(value),
            Type = SharedVariableListColumnTypeEnum.Number,
        };
    }

    private SharedVariableListDataRowItemModel InitBoolItem(string name, bool value)
    {
        return new SharedVariableListDataRowItemModel
        {
            ColumnName = name,
            Value = new JValue(value),
            Type = SharedVariableListColumnTypeEnum.Boolean,
        };
    }

    public async Task<ResponseResult<List<BulkListOperationOutcome>>> BulkDeleteVariableLists(BulkDeleteVariableListsRequest request)
    {
        // Duplicate IDs are collapsed, keeping the first entry and therefore its group id.
        var lists = request?.Lists?
            .GroupBy(l => l.SharedVariableListID)
            .Select(g => g.First())
            .ToList();

        var validationError = ValidateBulkListIds(lists?.Select(e => e.SharedVariableListID).ToList());
        // On a validation error, nothing is deleted and only that error is returned.
        if (validationError != null)
            return new ResponseResult<List<BulkListOperationOutcome>>(validationError, null, null, null);

        var outcomes = new List<BulkListOperationOutcome>();
        // Deletions run one at a time on the shared context, so a failure's pending changes must
        // be cleared before the next deletion.
        foreach (var entry in lists!)
        {
            try
            {
                var result = await DeleteVariableList(new SharedVariableListBaseRequest
                {
                    SharedVariableListID = entry.SharedVariableListID,
                    ExistingSharedVariableGroupId = entry.ExistingSharedVariableGroupId,
                });

                // drop tracked changes of a failed deletion so they don't leak into the next one
                if (result.HasErrors)
                    _obdenixDatabase.Context.ChangeTracker.Clear();

                // Errors from a failed deletion are joined with "; " into a single message.
                outcomes.Add(new BulkListOperationOutcome
                {
                    SharedVariableListID = entry.SharedVariableListID,
                    Success = !result.HasErrors,
                    Error = result.HasErrors ? string.Join("; ", result.Errors) : null,
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // The tracker is also cleared on an exception, so the next list starts from a
                // clean context.
                _obdenixDatabase.Context.ChangeTracker.Clear();
                outcomes.Add(new BulkListOperationOutcome
                {
                    SharedVariableListID = entry.SharedVariableListID,
                    Success = false,
                    Error = ex.Message,
                });
            }
        }

        // The response carries no top-level error even when some deletions failed, so callers must
        // inspect each outcome.
        return new ResponseResult<List<BulkListOperationOutcome>>(null, null, outcomes, null);
    }
}
