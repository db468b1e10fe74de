/*
 * Defines the settings, validation and script output for several query-list steps: replacing text
 * in a column, sorting by one column, sorting by several columns, switching rows and columns,
 * taking a row range, unioning another source, and updating a column with a script. Each step
 * keeps its settings in properties whose setters go through SetProperty. Each constructor fills in
 * catalog data such as category, quick-add flag, icon and preview, then calls SetUnchanged. A copy
 * is built in two stages: CloneOverride makes a blank instance, and CloneProperties copies this
 * class's settings before passing the clone to the base class. ToScriptCode appends at most one
 * statement per step to the shared StringBuilder, and the update-column step also registers its
 * script in the variables collection.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels;

[LocalizedDisplayName("_General_ReplaceColumnText")]
[AssociatedDialog(typeof(EditQueryAppliedStepReplaceTextDialog))]
internal class QueryListElementAppliedStepReplaceTextInfo : QueryListElementAppliedStepColumnBasedInfo
{
    private string _oldTextPart;
    private string _newTextPart;

    public string OldTextPart
    {
        get => _oldTextPart;
        set => SetProperty(value, ref _oldTextPart);
    }

    public string NewTextPart
    {
        get => _newTextPart;
        set => SetProperty(value, ref _newTextPart);
    }

    public QueryListElementAppliedStepReplaceTextInfo()
    {
        Category = QueryListStepCategories.ManipulateColumnData;
        IsQuickAdd = false;
        Icon = "pb_icon_replace";
        PreviewImage = $"{PreviewImageBaseUrl}08_ReplaceColumnText.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListReplaceTextStep_PreviewDescription");
        PreviewInfo = ResourcesHelper.GetValue("QueryListReplaceTextStep_PreviewInfo");
        // SetUnchanged comes after all the defaults above are assigned, so a new step starts from
        // this baseline.
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        // Only a blank instance is created here; CloneProperties fills in the settings, so a full
        // copy needs both calls.
        return new QueryListElementAppliedStepReplaceTextInfo();
    }

    protected override object CloneProperties(object clone)
    {
        // As<T> runs the lambda on the clone typed as this class, and the result then goes to the
        // base CloneProperties to copy the inherited settings.
        return base.CloneProperties(clone.As<QueryListElementAppliedStepReplaceTextInfo>(c =>
        {
            c.OldTextPart = OldTextPart;
            c.NewTextPart = NewTextPart;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        // No check is added for the text parts, so an empty OldTextPart or NewTextPart passes
        // validation here.
        base.Validate(messages);
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        // Values go in as they are, inside single quotes. For example, column City, old text NY
        // and new text New York give query.replaceText('City', 'NY', 'New York').
        code.AppendLine($"query.replaceText('{ColumnName}', '{OldTextPart}', '{NewTextPart}')");
    }
}

[DisplayName("Sort Column")]
[AssociatedDialog(typeof(EditQueryAppliedStepSortColumnDialog))]
internal class QueryListElementAppliedStepSortColumnInfo : QueryListElementAppliedStepColumnBasedInfo
{
    private ListElementColumnInfoSortOrders _sortOrder;

    public ListElementColumnInfoSortOrders SortOrder
    {
        get => _sortOrder;
        set => SetProperty(value, ref _sortOrder);
    }

    public QueryListElementAppliedStepSortColumnInfo()
    {
        Icon = "pb_icon_sort";
        // Ascending is set before SetUnchanged, so it is part of the starting state.
        SortOrder = ListElementColumnInfoSortOrders.Ascending;
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepSortColumnInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepSortColumnInfo>(c => c.SortOrder = SortOrder));
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        // Doubled braces produce literal braces, and the enum prints as its name. For example,
        // column Price with Ascending gives query.sort({ 'Price' }, { sortOrder.Ascending }).
        code.AppendLine($"query.sort({{ '{ColumnName}' }}, {{ sortOrder.{SortOrder} }})");
    }
}

[LocalizedDisplayName("_General_Sort_1")]
[AssociatedDialog(typeof(EditQueryAppliedStepSortColumnsDialog))]
internal class QueryListElementAppliedStepSortColumnsInfo : QueryListElementAppliedStepInfo
{
    /// <summary>
    /// Both fields hold comma-separated lists, and the two lists are written side by side in the
    /// same order.
    /// </summary>
    private string _columnNames;
    private string _sortOrders;

    public string ColumnNames
    {
        get => _columnNames;
        set => SetProperty(value, ref _columnNames);
    }

    public string SortOrders
    {
        get => _sortOrders;
        set => SetProperty(value, ref _sortOrders);
    }

    public QueryListElementAppliedStepSortColumnsInfo()
    {
        Category = QueryListStepCategories.FilterAndSort;
        IsQuickAdd = true;
        Icon = "pb_icon_sort";
        PreviewImage = $"{PreviewImageBaseUrl}15_Sort.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListSortColumnsStep_PreviewDescription");
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepSortColumnsInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepSortColumnsInfo>(c =>
        {
            c.ColumnNames = ColumnNames;
            c.SortOrders = SortOrders;
        }));
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        // RemoveEmptyEntries drops blanks, so "A,,B" gives two names. Spaces are kept, so "A, B"
        // gives "A" and " B".
        var columnNameArray = ColumnNames?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        var sortOrderArray = SortOrders?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        // If either property is null, no statement is written. The two counts are never compared.
        if (columnNameArray != null && sortOrderArray != null)
        {
            // For example, ColumnNames "Name,Age" and SortOrders "Ascending,Descending" give
            // query.sort({ 'Name', 'Age' }, { sortOrder.Ascending, sortOrder.Descending }).
            code.AppendLine(
                $"query.sort({{ '{string.Join("', '", columnNameArray)}' }}, {{ sortOrder.{string.Join(", sortOrder.", sortOrderArray)} }})");
        }
    }
}

[LocalizedDisplayName("QueryListElementAppliedStepSwitchRowsColumnsInfo_SwitchRows_Columns")]
internal class QueryListElementAppliedStepSwitchRowsColumnsInfo : QueryListElementAppliedStepInfo
{
    public bool IsLegacy { get; set; }

    public QueryListElementAppliedStepSwitchRowsColumnsInfo()
    {
        Category = QueryListStepCategories.EditColumnsAndTables;
        IsQuickAdd = false;
        Icon = "pb_datasource_webpage_table";
        PreviewImage = $"{PreviewImageBaseUrl}05_SwitchRowsColumns.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListSwitchRowsColumnsStep_PreviewDescription");
        SetUnchanged();
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        // bool.ToString gives "True" or "False", and ToLower turns that into the script literal
        // true or false.
        code.AppendLine($"query.switchRowsColumns({IsLegacy.ToString().ToLower()})");
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepSwitchRowsColumnsInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepSwitchRowsColumnsInfo>(c => c.IsLegacy = IsLegacy));
    }
}

[LocalizedDisplayName("QueryListElementAppliedStepTakeRowRangeInfo_SelectDataRows")]
[AssociatedDialog(typeof(EditQueryAppliedStepTakeRowRangeDialog))]
internal class QueryListElementAppliedStepTakeRowRangeInfo : QueryListElementAppliedStepInfo
{
    /// <summary>
    /// Range decides which of the two numbers matter: Top and Last use only RowCount, while Range
    /// also uses StartingIndex.
    /// </summary>
    private DataflowRangeDirection _range;
    private int _rowCount;
    private int _startingIndex;

    public DataflowRangeDirection Range
    {
        get => _range;
        set => SetProperty(value, ref _range);
    }

    public int RowCount
    {
        get => _rowCount;
        set => SetProperty(value, ref _rowCount);
    }

    public int StartingIndex
    {
        get => _startingIndex;
        set => SetProperty(value, ref _startingIndex);
    }

    public QueryListElementAppliedStepTakeRowRangeInfo()
    {
        Category = QueryListStepCategories.FilterAndSort;
        IsQuickAdd = false;
        Icon = "pb_icon_row_range";
        PreviewImage = $"{PreviewImageBaseUrl}21_SelectRange.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListTakeRangeStep_PreviewDescription");
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepTakeRowRangeInfo();
    }

    protected override string GetDisplayNameExtraText()
    {
        // Returning null means nothing extra is shown after the display name.
        return null;
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepTakeRowRangeInfo>(c =>
        {
            c.Range = Range;
            c.StartingIndex = StartingIndex;
            c.RowCount = RowCount;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // Only zero is rejected. Top and Last need a nonzero RowCount, and Range needs a nonzero
        // StartingIndex and a nonzero RowCount, so Range can add two errors.
        switch (Range)
        {
            case DataflowRangeDirection.Top:
            case DataflowRangeDirection.Last:
                if (RowCount == 0)
                {
                    messages.AddError(ResourcesHelper.GetValue(
                        "QueryListElementAppliedStepTakeLastInfo_LastValueIsNotValidForStep_0_OfDataflow_1_",
                        GetDisplayName(false), GetParentQueryName()));
                }

                break;
            case DataflowRangeDirection.Range:
                if (StartingIndex == 0)
                {
                    messages.AddError(ResourcesHelper.GetValue(
                        "QueryListElementAppliedStepTakeTopInfo_TopValueIsNotValidForStep_0_OfDataflow_1_",
                        GetDisplayName(false), GetParentQueryName()));
                }

                if (RowCount == 0)
                {
                    messages.AddError(ResourcesHelper.GetValue(
                        "QueryListElementAppliedStepTakeLastInfo_LastValueIsNotValidForStep_0_OfDataflow_1_",
                        GetDisplayName(false), GetParentQueryName()));
                }

                break;

            default:
                // Any other Range value makes Validate throw instead of adding a message.
                throw new ArgumentOutOfRangeException();
        }
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        // For example, Range with StartingIndex 10 and RowCount 5 gives query.takeRange(10, 5). An
        // unmatched Range gives an empty string, so only an empty line is appended.
        var statement = Range switch
        {
            DataflowRangeDirection.Top => $"query.takeTop({RowCount})",
            DataflowRangeDirection.Last => $"query.takeLast({RowCount})",
            DataflowRangeDirection.Range => $"query.takeRange({StartingIndex}, {RowCount})",
            _ => ""
        };

        code.AppendLine(statement);
    }
}

[LocalizedDisplayName("_General_Union")]
[AssociatedDialog(typeof(EditQueryAppliedStepUnionDialog))]
internal class QueryListElementAppliedStepUnionInfo : QueryListElementAppliedStepInfo
{
    private string _unionSource;

    public string UnionSource
    {
        get => _unionSource;
        set => SetProperty(value, ref _unionSource);
    }

    public QueryListElementAppliedStepUnionInfo()
    {
        Category = QueryListStepCategories.UniteTables;
        IsQuickAdd = false;
        Icon = "pb_icon_union";
        PreviewImage = $"{PreviewImageBaseUrl}18_Union.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListUnionStep_PreviewDescription");
        PreviewInfo = ResourcesHelper.GetValue("QueryListUnionStep_PreviewInfo");
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepUnionInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepUnionInfo>(c => c.UnionSource = UnionSource));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // A null, empty or whitespace-only source name counts as missing.
        if (UnionSource.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue(
                "QueryListElementAppliedStepUnionInfo_UnionSourceIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(false),
                GetParentQueryName()));
        }
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        // The source name becomes a member of data, so Orders gives query.union(data.Orders).
        code.AppendLine($"query.union(data.{UnionSource})");
    }

    protected override string GetDisplayNameExtraText()
    {
        // The union source name is shown as extra text next to the step's display name.
        return UnionSource;
    }
}

[LocalizedDisplayName("_General_UpdateColumn")]
[AssociatedDialog(typeof(EditQueryAppliedStepUpdateColumnDialog))]
internal class QueryListElementAppliedStepUpdateColumnInfo : QueryListElementAppliedStepColumnBasedInfo,
    IQueryListElementAppliedStepScriptDefined
{
    private SimpleScriptInfo _columnUpdateCode;

    public SimpleScriptInfo ColumnUpdateCode
    {
        get => _columnUpdateCode;
        set => SetProperty(value, ref _columnUpdateCode, true);
    }

    public QueryListElementAppliedStepUpdateColumnInfo()
    {
        Category = QueryListStepCategories.ManipulateColumnData;
        IsQuickAdd = true;
        Icon = "pb_icon_update";
        PreviewImage = $"{PreviewImageBaseUrl}07_UpdateColumns.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListUpdateColumnStep_PreviewDescription");
        SetUnchanged();
    }

    [OnDeserialized]
    internal void OnDeserializingMethod(StreamingContext context)
    {
        // Data loaded without a script object still ends up with an empty one. Without it,
        // SetDefinedScript would have nowhere to store a script for a loaded step.
        ColumnUpdateCode ??= new SimpleScriptInfo();
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepUpdateColumnInfo();
    }

    protected override object CloneProperties(object clone)
    {
        // Clone gives the copy its own script object, so editing the copy's script leaves the
        // original unchanged. A null script becomes a new empty one.
        return base.CloneProperties(clone.As<QueryListElementAppliedStepUpdateColumnInfo>(c =>
            c.ColumnUpdateCode = ColumnUpdateCode == null ? new SimpleScriptInfo() : (SimpleScriptInfo)ColumnUpdateCode.Clone()));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // The error covers both a missing script object and a script that is empty or only
        // whitespace.
        if (ColumnUpdateCode == null || ColumnUpdateCode.Script.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue(
                "QueryListElementAppliedStepUpdateColumnInfo_ColumnUpdateScriptIsNotValidForStep_0_OfDataflow_1_",
                GetDisplayName(false), GetParentQueryName()));
        }
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        // The script body is not written inline. It is stored as a Script-type variable under the
        // next parameter name, and the statement refers to it by that name.
        var variableName = variables.GetNextFunctionParameterName();

        variables.Add(new QueryListElementVariableInfo
        {
            Name = variableName,
            Type = QueryListElementVariableInfoTypes.Script,
            Value = ColumnUpdateCode?.Script
        });

        // For example, column Total gives query.update('Total', <name>), where <name> is the
        // variable just added.
        code.AppendLine($"query.update('{ColumnName}', {variableName})");
    }

    public void SetDefinedScript(int index, string script, string oldSource, string newSource)
    {
        // Index 0 is the only valid value, matching the single entry that DefinedScripts returns.
        if (index != 0)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        // If there is no script object, the call does nothing.
        if (ColumnUpdateCode != null)
        {
            ColumnUpdateCode.Script = script;
        }
    }

    /// <summary>
    /// This always yields exactly one element, and that element is null when ColumnUpdateCode is
    /// null.
    /// </summary>
    public System.Collections.Generic.IEnumerable<string> DefinedScripts => new[] { ColumnUpdateCode?.Script };
}
