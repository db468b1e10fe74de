/*
 * Helpers for setting up data sources in the designer. They validate URIs that may contain script
 * code or parameters, and keep the settings string of recently created data source tags in
 * most-recent-first order. They map a data source tag to the view model command that adds it under
 * a data tree node. They also make column names usable by turning special characters into
 * underscores, then adding underscores until every name is unique.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using Obdenix.Common.SqlServerNative;
using Obdenix.Designer.Core;
using Obdenix.Designer.Properties;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Helpers;

internal static class DataSourceHelper
{
    /// <summary>
    /// Convenience overload that discards the parsed URI and any script error.
    /// </summary>
    public static bool ValidateUri(string uriString)
    {
        return ValidateUri(uriString, out _);
    }

    public static bool ValidateUri(string uriString, out Uri uri)
    {
        return ValidateUri(uriString, out uri, out _);
    }

    /// <summary>
    /// Script text is evaluated first, so the absolute-URI check runs on the evaluated result. Null
    /// or empty input returns false with a null URI and a null message. If anything in the try
    /// block throws, the exception message comes back in scriptErrorMessage and the result is
    /// false. A relative string such as "data/x.json" also yields false.
    /// </summary>
    public static bool ValidateUri(string uriString, out Uri uri, out string scriptErrorMessage)
    {
        scriptErrorMessage = null;

        if (uriString.IsNotNullOrEmpty())
        {
            try
            {
                if (ScriptHelper.ContainsCodeOrParameter(uriString))
                {
                    uriString = ScriptHelper.EvalText(uriString);
                }

                return Uri.TryCreate(uriString, UriKind.Absolute, out uri);
            }
            catch (Exception e)
            {
                scriptErrorMessage = e.Message;
            }
        }

        uri = null;
        return false;
    }

    /// <summary>
    /// Replaces the stored list wholesale with the tags of the collection, in its order, joined by
    /// semicolons: tags Csv and Json give "Csv;Json".
    /// </summary>
    public static void OverrideRecentCreatedDatasources(ObservableCollection<Datasource> datasources)
    {
        var sb = new StringBuilder();

        foreach (var item in datasources)
        {
            sb.Append(item.Tag);
            sb.Append(";");
        }

        Settings.Default.RecentCreatedDatasources = sb.ToString().TrimEnd(';');
    }

    /// <summary>
    /// Moves or adds the tag to the front of the stored semicolon list. With "Csv;Json;Xml" stored,
    /// tag Json gives "Json;Csv;Xml" and a new tag Sap gives "Sap;Csv;Json;Xml". List.Remove drops
    /// only the first matching entry.
    /// </summary>
    public static void SetRecentCreatedDatasources(Datasource datasource)
    {
        var sb = new StringBuilder();
        var items = Settings.Default.RecentCreatedDatasources.Split(';').ToList();

        if (items.Count > 0)
        {
            if (items.Contains(datasource.Tag))
            {
                items.Remove(datasource.Tag);
            }
        }

        items.Insert(0, datasource.Tag);

        foreach (var item in items)
        {
            sb.Append(item);
            sb.Append(";");
        }

        Settings.Default.RecentCreatedDatasources = sb.ToString().TrimEnd(';');
    }

    /// <summary>
    /// Returns a deferred action instead of running the command, so the caller decides when the
    /// data source is added. The lambda captures vm and dataRoot, and dataRoot becomes the command
    /// parameter. Tags match case-sensitively, and an unknown tag gives null.
    /// </summary>
    public static Action GetDatasourceCommand(string datasourceTag, MainWindowViewModel vm, TreeViewNodeItem dataRoot)
    {
        switch (datasourceTag)
        {
            case "Time":
                return () => vm.AddTimeCommand.Execute(dataRoot);

            case "RSS":
                return () => vm.AddFeedDataCommand.Execute(dataRoot);

            case "Csv":
                return () => vm.AddCSVDataCommand.Execute(dataRoot);

            case "NetworkFiles":
                return () => vm.AddNetworkFilesDataCommand.Execute(dataRoot);

            case "Json":
                return () => vm.AddJSonDataCommand.Execute(dataRoot);

            case "OData":
                return () => vm.AddOdataDataCommand.Execute(dataRoot);

            case "Xml":
                return () => vm.AddXmlDataCommand.Execute(dataRoot);

            case "E-Mail":
                return () => vm.AddMailDataCommand.Execute(dataRoot);

            case "WebpageTable":
                return () => vm.AddWebpageDataCommand.Execute(dataRoot);

            case "Sap":
                return () => vm.AddSapDataCommand.Execute(dataRoot);

            case "SqlServer":
                return () => vm.AddSqlServerNativeDataCommand.Execute(dataRoot);

            case "OracleServer":
                return () => vm.AddOracleServerDataCommand.Execute(dataRoot);

            case "Odbc":
                return () => vm.AddOdbcDataCommand.Execute(dataRoot);

            case "Excel":
                return () => vm.AddExcelDataCommand.Execute(dataRoot);

            case "GoogleSheet":
                return () => vm.AddGoogleSpreadsheetDataCommand.Execute(dataRoot);

            case "GoogleSheet2":
                return () => vm.AddGoogleSpreadsheet2DataCommand.Execute(dataRoot);

            case "SharepointList":
                return () => vm.AddSharepointListDataCommand.Execute(dataRoot);

            case "AzureIoTHub":
                return () => vm.AddAzureIoTHubDataCommand.Execute(dataRoot);

            case "AzureEventHub":
                return () => vm.AddAzureEventHubDataCommand.Execute(dataRoot);

            case "MQTT":
                return () => vm.AddMQTTDataCommand.Execute(dataRoot);

            case "OpcUa":
                return () => vm.AddOpcUADataCommand.Execute(dataRoot);

            case "Modbus":
                return () => vm.AddModbusDataCommand.Execute(dataRoot);

            case "SiemensS7":
                return () => vm.AddS7DataCommand.Execute(dataRoot);

            case "Mitsubishi":
                return () => vm.AddMitsubishiDataCommand.Execute(dataRoot);

            case "Rockwell":
                return () => vm.AddRockwellDataCommand.Execute(dataRoot);

            case "Beckhoff":
                return () => vm.AddBeckhoffDataCommand.Execute(dataRoot);

            case "MicrosoftCalendar":
                return () => vm.AddMicrosoftCalendarDataCommand.Execute(dataRoot);

            case "MicrosoftTeams":
                return () => vm.AddMicrosoftTeamsDataCommand.Execute(dataRoot);

            case "MicrosoftSharepoint":
                return () => vm.AddMicrosoftSharepointDataCommand.Execute(dataRoot);

            case "MicrosoftOutlook":
                return () => vm.AddMicrosoftOutlookDataCommand.Execute(dataRoot);

            case "MicrosoftToDo":
                return () => vm.AddMicrosoftToDoDataCommand.Execute(dataRoot);

            case "ObdenixEdge":
                return () => vm.AddEdgeDataCommand.Execute(dataRoot);

            case "ObdenixBox":
                return () => vm.AddObdenixDataCommand.Execute(dataRoot);

            case "ObdenixHubList":
                return () => vm.AddObdenixHUBDataCommand.Execute(dataRoot);

            case "BacNet":
                return () => vm.AddBacNetDataCommand.Execute(dataRoot);

            case "ObdenixHubFiles":
                return () => vm.AddObdenixHUBFilesCommand.Execute(dataRoot);
        }

        return null;
    }

    /// <summary>
    /// Characters that ReplaceColumnName turns into underscores and IsValidColumnName rejects.
    /// </summary>
    public const string SpecialChars = "./\\[]%- '";

    /// <summary>
    /// Cleans each name with ConvertHelper.RemoveSpecialCharacters, then resolves duplicates
    /// without regard to case by comparing upper-cased copies. A clashing name gets as many
    /// underscores as it takes to reach an unused key, and those underscores are appended to the
    /// original-case name. For "A", "a", "A" the keys become A, A_, A__, so the result is "A",
    /// "a_", "A__", in the input's order and length.
    /// </summary>
    public static List<string> RemoveSpecialCharactersFromColumnNames(List<string> columnNames)
    {
        var replacedColumnNames = columnNames.Select(a => ConvertHelper.RemoveSpecialCharacters(a)).ToList();
        var upperReplacedColumnNames = replacedColumnNames.Select(a => a.ToUpperInvariant()).ToList();
        var columnDictionary = new Dictionary<string, string>();
        var replacedColumns = new Dictionary<int, string>();

        var colIndex = 0;
        foreach (var colName in upperReplacedColumnNames)
        {
            var replacedColName = colName;
            string replacedChars = null;

            // Suffixed keys are registered too, so a later name cannot land on a key that an
            // earlier suffix produced.
            while (columnDictionary.ContainsKey(replacedColName))
            {
                replacedColName += "_";
                replacedChars += "_";
            }

            columnDictionary.Add(replacedColName, null);

            if (replacedChars.IsNotNullOrEmpty())
            {
                replacedColumns.Add(colIndex, replacedChars);
            }

            colIndex++;
        }

        // The suffixes recorded by index are appended here to the cleaned names, which keep their
        // original case.
        foreach (var rc in replacedColumns)
        {
            replacedColumnNames[rc.Key] += rc.Value;
        }

        return replacedColumnNames;
    }

    /// <summary>
    /// Renames the columns in place. Each name is cleaned by ReplaceColumnName, then gets
    /// underscores until no other column's current name matches it, ignoring case; columns not yet
    /// visited still hold their raw names in that check. With "a b" and "a_b", the first becomes
    /// "a_b", clashes with the second's raw name and ends as "a_b_", and the second then stays
    /// "a_b".
    /// </summary>
    public static void ReplaceColumnNames(List<SqlResultColumnInformation> columns)
    {
        foreach (var column in columns)
        {
            var colName = column.Name;
            var replacedColumnName = ReplaceColumnName(colName);

            // Erstmal nachdem im DataSet enthalten ist
            while (columns.Any(a => !a.Equals(column) && a.Name.ToLowerInvariant() == replacedColumnName.ToLowerInvariant()))
            {
                replacedColumnName += "_";
            }

            column.Name = replacedColumnName;
        }
    }

    /// <summary>
    /// Extension form for DataTable columns with the same renaming, but the clash test goes through
    /// ContainsColumnName, which tells renamed columns from later ones by position. With "A B" and
    /// "A_B", the first becomes "A_B", finds the later exact "A_B" and turns into "A_B_"; the
    /// second keeps "A_B".
    /// </summary>
    public static void ReplaceColumnNames(this DataColumnCollection columns)
    {
        var columnIndex = 0;
        foreach (DataColumn column in columns)
        {
            var colName = column.ColumnName;
            var replacedColumnName = ReplaceColumnName(colName);

            // Erstmal nachdem im DataSet enthalten ist
            while (ContainsColumnName(columns, replacedColumnName, columnIndex))
            {
                replacedColumnName += "_";
            }

            column.ColumnName = replacedColumnName;
            // The index must advance in step with the foreach so that ContainsColumnName skips the
            // column being renamed.
            columnIndex++;
        }
    }

    /// <summary>
    /// Walks the collection by position and skips colIndex, the column being renamed.
    /// </summary>
    private static bool ContainsColumnName(DataColumnCollection columns, string colName, int colIndex)
    {
        var currentColIndex = 0;
        foreach (DataColumn column in columns)
        {
            if (currentColIndex == colIndex)
            {
                currentColIndex++;
                continue;
            }

            // Earlier columns count without case; a later, not yet processed column counts only
            // with its exact name, the one clash that makes setting the name throw.
            if (column.ColumnName.Equals(colName, currentColIndex < colIndex ? StringComparison.InvariantCultureIgnoreCase : StringComparison.Ordinal))
            {
                return true;
            }

            currentColIndex++;
        }

        return false;
    }

    /// <summary>
    /// Same uniqueness pass as RemoveSpecialCharactersFromColumnNames, but names are first cleaned
    /// with ReplaceColumnName, so "a.b" and "a b" both become "a_b" and the second comes back as
    /// "a_b_".
    /// </summary>
    public static List<string> ReplaceColumnNames(List<string> columnNames)
    {
        var replacedColumnNames = columnNames.Select(a => ReplaceColumnName(a)).ToList();
        var upperReplacedColumnNames = replacedColumnNames.Select(a => a.ToUpperInvariant()).ToList();
        var columnDictionary = new Dictionary<string, string>();
        var replacedColumns = new Dictionary<int, string>();

        var colIndex = 0;
        foreach (var colName in upperReplacedColumnNames)
        {
            var replacedColName = colName;
            string replacedChars = null;

            while (columnDictionary.ContainsKey(replacedColName))
            {
                replacedColName += "_";
                replacedChars += "_";
            }

            columnDictionary.Add(replacedColName, null);

            if (replacedChars.IsNotNullOrEmpty())
            {
                replacedColumns.Add(colIndex, replacedChars);
            }

            colIndex++;
        }

        foreach (var rc in replacedColumns)
        {
            replacedColumnNames[rc.Key] += rc.Value;
        }

        return replacedColumnNames;
    }

    /// <summary>
    /// Maps characters one to one, special ones to '_', so length is kept: "Sales.Q1" gives
    /// "Sales_Q1". An empty or whitespace-only result gets one extra '_', so "" gives "_". A lone
    /// space is itself special, so " " becomes "_" without the extra one.
    /// </summary>
    public static string ReplaceColumnName(string columnName)
    {
        var sb = new StringBuilder();

        foreach (var chr in columnName)
        {
            if (SpecialChars.IndexOf(chr) < 0)
            {
                sb.Append(chr);
            }
            else
            {
                sb.Append('_');
            }
        }

        if (string.IsNullOrWhiteSpace(sb.ToString()))
        {
            sb.Append('_');
        }

        return sb.ToString();
    }

    /// <summary>
    /// True when no character of SpecialChars occurs; an empty name counts as valid.
    /// </summary>
    public static bool IsValidColumnName(string columnName)
    {
        return columnName.All(chr => SpecialChars.IndexOf(chr) < 0);
    }
}
