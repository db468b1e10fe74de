/*
 * Describes a query step that converts one or more columns to new data types, each with a default
 * value. Three values line up by position: the bracketed names in ColumnNames, the comma-separated
 * enum names in ColumnDataTypes and the ColumnDefaultValues array. Validate checks each type and
 * default pair and stops at the first problem it finds. ToScriptCode walks the same lists to emit
 * one query.changeType call per column. Cloning copies all three values and gives the clone its
 * own defaults array.
 */
using Obdenix.Designer.Core;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels;

[LocalizedDisplayName("_General_ChangeColumnDataType")]
[AssociatedDialog(typeof(EditQueryAppliedStepChangeTypeDialog))]
class QueryListElementAppliedStepChangeTypeInfo : QueryListElementAppliedStepInfo
{
    public QueryListElementAppliedStepChangeTypeInfo()
    {
        Category = QueryListStepCategories.EditColumnsAndTables;
        IsQuickAdd = false;
        Icon = "pb_icon_change_datatype";
        PreviewImage = PreviewImageBaseUrl + "04_ColumnDatatype.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListChangeTypeColumnStep_PreviewDescription");
        SetUnchanged();
    }

    private string _columnDataTypes;
    private string[] _columnDefaultValues;
    private string _columnNames;

    /// <summary>
    /// This value is worked out from ColumnNames on every read, so it is left out of JSON and only
    /// ColumnNames carries the names there.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string[] ColumnNamesList
    {
        get
        {
            // Returns null for a blank ColumnNames. Otherwise each lazy bracket match becomes one
            // entry, so "[Id][Name]" gives two entries in that order. A name containing ']' ends
            // at its first closing bracket.
            if (!this._columnNames.IsNotNullOrWhiteSpace())
            {
                return null;
            }

            return Regex.Matches(this._columnNames, @"\[(.*?)\]").Cast<Match>().Select(a => a.Value).ForEach(a => a = a.Replace("[", "").Replace("]", "")).ToArray();
        }
    }

    public string ColumnNames
    {
        get { return this._columnNames; }
        set { this.SetProperty(value, ref this._columnNames); }
    }

    public string ColumnDataTypes
    {
        get { return this._columnDataTypes; }
        set { this.SetProperty(value, ref this._columnDataTypes); }
    }

    public string[] ColumnDefaultValues
    {
        get { return this._columnDefaultValues; }
        set { this.SetProperty(value, ref this._columnDefaultValues); }
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepChangeTypeInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepChangeTypeInfo>(
            c =>
                {
                    c.ColumnDataTypes = this.ColumnDataTypes;
                    // ToArray gives the clone its own array so editing defaults on one step does
                    // not alter the other; null defaults stay null.
                    c.ColumnDefaultValues = this.ColumnDefaultValues?.ToArray();
                    c.ColumnNames = this.ColumnNames;
                }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // indexer pairs the n-th type with the n-th default and moves on only when a pair passes
        // its checks.
        var indexer = 0;
        foreach (var item in this.ColumnDataTypes.Split(','))
        {
            // Enum.Parse throws ArgumentException for a name that is not a DataElementInfoTypes
            // member.
            var dataType = (DataElementInfoTypes)Enum.Parse(typeof(DataElementInfoTypes), item);
            var defaultValue = this.ColumnDefaultValues[indexer];

            // Time is refused for this step whatever its default is. Each error is followed by a
            // return, so one call adds at most one message.
            if (dataType == DataElementInfoTypes.Time)
            {
                messages.AddError(ResourcesHelper.GetValue("_General_ColumnDataTypeIsNotValidForStep_0_OfDataflowElement_1_", this.GetDisplayName(false), this.GetParentQueryName()));
                return;
            }

            if (dataType == DataElementInfoTypes.Number)
            {
                double number;
                // A blank default is allowed. Otherwise it must parse in invariant culture with
                // NumberStyles.Any, so "1,234.5" passes, with the comma read as a group separator,
                // while "1.234,5" fails.
                if (!defaultValue.IsNullOrWhiteSpace() && !double.TryParse(defaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                {
                    messages.AddError(ResourcesHelper.GetValue("_General_ColumnDefaultValueIsNotValidForStep_0_OfDataflowElement_1_", this.GetDisplayName(false), this.GetParentQueryName()));
                    return;
                }
            }
            else if (dataType == DataElementInfoTypes.Boolean)
            {
                bool boolean;
                // bool.TryParse accepts only "true" or "false" in any letter case, so a default
                // such as "yes" or "1" is reported.
                if (!defaultValue.IsNullOrWhiteSpace() && !bool.TryParse(defaultValue, out boolean))
                {
                    messages.AddError(ResourcesHelper.GetValue("_General_ColumnDefaultValueIsNotValidForStep_0_OfDataflowElement_1_", this.GetDisplayName(false), this.GetParentQueryName()));
                    return;
                }
            }

            indexer++;
        }
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        var indexer = 0;
        // The names are read once, and names[indexer] expects ColumnNamesList to hold at least as
        // many entries as there are types.
        var names = this.ColumnNamesList;

        // Empty entries from doubled or trailing commas are dropped, so "Text,,Number" produces
        // two calls.
        foreach (var item in this.ColumnDataTypes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var dataType = (DataElementInfoTypes)Enum.Parse(typeof(DataElementInfoTypes), item);
            var defaultValue = this.ColumnDefaultValues[indexer];
            string replacementString = null;

            if (dataType == DataElementInfoTypes.Text)
            {
                // Quotes in the default are backslash-escaped, so it's becomes 'it\'s'. A null
                // default yields ''.
                replacementString = "'" + defaultValue?.Replace("'", "\\'") + "'";
            }
            else if (dataType == DataElementInfoTypes.Number)
            {
                double number;
                // A blank or unparsable number falls back to 0. A valid one is printed again in
                // invariant culture, so "1,234.5" is emitted as 1234.5.
                if (!defaultValue.IsNullOrWhiteSpace() && double.TryParse(defaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                {
                    replacementString = number.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    replacementString = "0";
                }
            }
            else if (dataType == DataElementInfoTypes.Boolean)
            {
                bool boolean;
                // Anything that does not parse as a boolean becomes false, and the output is
                // always lowercase.
                if (!defaultValue.IsNullOrWhiteSpace() && bool.TryParse(defaultValue, out boolean))
                {
                    replacementString = boolean ? "true" : "false";
                }
                else
                {
                    replacementString = "false";
                }
            }

            // The enum member name follows "columnType.", so a Number type with default "2" ends
            // the call with columnType.Number, 2.
            code.AppendLine($"query.changeType('{names[indexer]}', columnType.{dataType}, {replacementString})");

            indexer++;
        }
    }
}
