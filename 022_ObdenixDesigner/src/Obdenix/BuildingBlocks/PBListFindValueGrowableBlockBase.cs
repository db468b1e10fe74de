/*
 * Implements a growable find-value block shared by the contains, indexof and lastindexof blocks.
 * It has a list dropdown, a first column/value pair and any number of extra COLn/VALn condition
 * rows, whose count is kept in the block state under FILTERS. GenerateCode turns every filled pair
 * into a Lua table of column = value entries and passes it to the subclass's FunctionName on the
 * chosen list. RefreshColumnDropdownOptions keeps the column dropdowns from repeating a column,
 * and each value input's check follows the data type of its selected column. The add and delete
 * icons grow or shrink the rows at the highest-numbered end.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks;

public abstract class PBListFindValueGrowableBlockBase : ListBlock
{
    /// <summary>
    /// Path geometry for the add icon, which CreatePathIconField hands to FieldPath at 16 by 16.
    /// </summary>
    const string AddPathIcon = "M75.429,34.286H61.715v27.429H34.286v13.714h27.429v27.43h13.714v-27.43h27.429V61.715H75.429V34.286z M109.715,0H27.429    C12.28,0,0,12.281,0,27.429v82.286c0,15.149,12.28,27.429,27.429,27.429h82.286c15.149,0,27.429-12.28,27.429-27.429V27.429    C137.144,12.281,124.864,0,109.715,0z M123.43,102.858c0,11.361-9.21,20.572-20.571,20.572H34.286    c-11.361,0-20.571-9.21-20.571-20.572V34.286c0-11.361,9.21-20.572,20.571-20.572h68.573c11.361,0,20.571,9.21,20.571,20.572    V102.858z";
    const string DeletePathIcon = "m109.715,0h-82.286c-15.149,0-27.429,12.281-27.429,27.429v82.287c0,15.148 12.28,27.428 27.429,27.428h82.286c15.148,0 27.429-12.28 27.429-27.428v-82.287c0-15.148-12.28-27.429-27.429-27.429zm13.715,102.858c0,11.362-9.21,20.572-20.572,20.572h-68.572c-11.361,0-20.571-9.21-20.571-20.572v-68.572c0-11.361 9.21-20.572 20.571-20.572h68.572c11.362,0 20.572,9.21 20.572,20.572v68.572zm-36.604-61.545l-18.254,18.254-18.255-18.254-9.127,9.127 18.254,18.254-18.254,18.254 9.127,9.126 18.254-18.253 18.254,18.253 9.127-9.126-18.253-18.254 18.254-18.254-9.127-9.127z";

    /// <summary>
    /// Number of extra condition rows, numbered 1 to _filters; every change is mirrored into the
    /// FILTERS state value, which the constructor reads back to rebuild the rows.
    /// </summary>
    uint _filters;
    /// <summary>
    /// True while RefreshColumnDropdownOptions runs, so a SelectionChanged raised during the
    /// rebuild neither re-enters the refresh nor triggers UpdateAfterContentChange through
    /// HookColumnField.
    /// </summary>
    bool _refreshingColumns;
    /// <summary>
    /// The option array last given to each column dropdown, keyed by field name, so that unchanged
    /// dropdowns are not rebuilt; it is cleared when the list changes or a row is deleted.
    /// </summary>
    readonly Dictionary<string, string[]> _appliedColumnOptions = new();

    protected PBListFindValueGrowableBlockBase(Workspace workspace, string typeName, string id, string data, string state) : base(workspace, typeName, id, data, state)
    {
        (bool showOnlyDataSources, bool showOnlyInternalLists) = DataHelper.SplitData(data, true, true);

        Lists = DataHelper.GetListNames(showOnlyDataSources, showOnlyInternalLists, true);

        string? selectListName = null;
        FieldDropdown listDropdown;
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false);
            listDropdown = new FieldDropdown([]);
        }
        else
        {
            selectListName = Lists[0];
            listDropdown = new FieldDropdown(Lists, selectListName);
        }

        listDropdown.Control.SelectionChanged += OnListFieldSelectionChanged;

        // Every row is built with the full column set of the preselected list and is only narrowed
        // once a selection change or an add or delete runs RefreshColumnDropdownOptions.
        string[] columnNames = string.IsNullOrEmpty(selectListName) ? [] : DataHelper.GetListColumnNames(selectListName);

        var input = AppendValueInput("VALUE");

        // "+" / "-" icons for adding and removing filter rows
        input.AppendField(CreatePathIconField(true), null).AppendField(CreatePathIconField(false), "DELICO");

        input
            .AppendField(LeadingLabel)
            .AppendField(listDropdown, "LIST")
            .AppendField(Loc("_General_InColumn"))
            .AppendFieldDropdown(columnNames, columnNames.Length > 0 ? columnNames[0] : null, "COLUMN")
            .AppendField(TrailingLabel);

        // Hooking the first pair also sets the VALUE check from the preselected column.
        HookColumnField("COLUMN", "VALUE");

        // A missing or non-numeric FILTERS value means zero extra rows.
        if (!uint.TryParse(State.Get("FILTERS"), out _filters))
            _filters = 0;

        // Make sure the FILTERS state value is also stored if
        // the block is new (State is never null, but not necessarily has state value "FILTERS")
        State.Set("FILTERS", _filters.ToString());

        // Hide the "-" icon if there are no rows
        if (_filters == 0)
            GetField("DELICO").Control.Visibility = Visibility.Hidden;

        // Add possibly existing filter rows
        for (uint i = 1; i <= _filters; i++)
            AppendFilterRow(i, columnNames);

        SetColour(Constants.BlocksHueFunctions);
        SetOutput(true, OutputType);
        SetToolTip(ToolTipText);
    }

    /// <summary>The Lua function to call on the list, e.g. "contains" or "indexof"</summary>
    protected abstract string FunctionName { get; }
    /// <summary>The output data type</summary>
    protected abstract string OutputType { get; }
    /// <summary>The text before the list field, e.g. "Does list" or "In list"</summary>
    protected abstract string LeadingLabel { get; }
    /// <summary>The text after the column field, e.g. "contain?" or "get index of?"</summary>
    protected abstract string TrailingLabel { get; }
    /// <summary>The block tooltip, e.g. PBListContainsBlock_ToolTip</summary>
    protected abstract string ToolTipText { get; }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");

        var conditions = new List<string>();
        // The first pair is added even when nothing is connected, with the text null as its value;
        // it is skipped only when no column is chosen.
        AddCondition(conditions, (string?)GetFieldValue("COLUMN"), Lua.ValueToCode(this, "VALUE", Order.None) ?? "null");

        for (uint index = 1; index <= _filters; index++)
        {
            var column = (string?)GetFieldValue($"COL{index}");
            var value = Lua.ValueToCode(this, $"VAL{index}", Order.None);
            // Extra rows count only when both a column and a connected value exist, so half-filled
            // rows drop out of the condition table.
            if (!string.IsNullOrEmpty(column) && !string.IsNullOrEmpty(value))
                AddCondition(conditions, column, value);
        }

        // For example, COLUMN Name and row 1 Qty give { Name = <VALUE code>, Qty = <VAL1 code> },
        // wrapped as data.<list>.<FunctionName>(...).
        var where = "{ " + string.Join(", ", conditions) + " }";
        return ($"data.{list}.{FunctionName}({where})", Order.Atomic);
    }

    static void AddCondition(List<string> parts, string column, string value)
    {
        if (string.IsNullOrEmpty(column))
            return;

        // Names that are not plain Lua identifiers become bracketed keys built with Lua.Quote, so
        // a column such as Order No still forms a valid table entry.
        var left = IsLuaIdentifier(column) ? column : "[" + Lua.Quote(column) + "]";
        parts.Add($"{left} = {value}");
    }

    /// <summary>
    /// Row index maps to input VAL{index} and dropdown COL{index}; GenerateCode, the delete handler
    /// and the refresh loops rely on this numbering.
    /// </summary>
    void AppendFilterRow(uint index, string[] columns)
    {
        AppendValueInput($"VAL{index}")
            .AppendField(Loc("_General_And2"))
            .AppendFieldDropdown(columns, columns.Length > 0 ? columns[0] : null, $"COL{index}")
            .AppendField("=");
        HookColumnField($"COL{index}", $"VAL{index}");
    }

    /// <summary>Hooks a column dropdown up so the connected value block gets a fitting check as often as the column changes</summary>
    void HookColumnField(string columnFieldName, string valueInputName)
    {
        // Only dropdown fields get the handler, but the check below is applied for the current
        // selection in either case.
        if (GetField(columnFieldName) is FieldDropdown dropdown)
        {
            dropdown.Control.SelectionChanged += (_, _) =>
            {
                // During a refresh the check is updated without a redraw, and the
                // RefreshColumnDropdownOptions call that follows returns at once.
                UpdateValueCheck(columnFieldName, valueInputName, refresh: !_refreshingColumns);
                RefreshColumnDropdownOptions();
            };
        }

        UpdateValueCheck(columnFieldName, valueInputName, refresh: false);
    }

    /// <summary>Keeps the value input checked to the selection of the column dropdown</summary>
    void UpdateValueCheck(string columnFieldName, string valueInputName, bool refresh)
    {
        var valueInput = GetInput(valueInputName);
        if (valueInput == null)
            return;

        // With no list, no column or a column that is not found, the existing check is left as it
        // is.
        var check = GetCheckForColumn(GetFieldValue(columnFieldName) as string);
        if (string.IsNullOrEmpty(check))
            return;

        valueInput.SetCheck(check);

        if (refresh)
            UpdateAfterContentChange();
    }

    string? GetCheckForColumn(string? columnName)
    {
        if (string.IsNullOrEmpty(columnName))
            return null;

        var listName = GetFieldValue("LIST") as string;
        if (listName.IsNullOrEmpty())
            return null;

        // The first column with exactly that name supplies the check as its DataType text.
        var column = DataHelper.GetListColumns(listName).FirstOrDefault(c => c.Name == columnName);
        return column?.DataType.ToString();
    }

    string[] GetCurrentColumns()
    {
        var listName = GetFieldValue("LIST") as string;
        return listName.IsNullOrEmpty() ? [] : DataHelper.GetListColumnNames(listName);
    }

    /// <summary>The columns selected by the row dropdowns above the given row</summary>
    List<string> GetUsedColumns(uint upToIndexExclusive)
    {
        var used = new List<string>();
        // Empty selections are skipped, and duplicates are kept as they are.
        if (GetFieldValue("COLUMN") is string firstColumn && !string.IsNullOrEmpty(firstColumn))
            used.Add(firstColumn);

        for (uint i = 1; i < upToIndexExclusive; i++)
        {
            if (GetFieldValue($"COL{i}") is string column && !string.IsNullOrEmpty(column))
                used.Add(column);
        }

        return used;
    }

    string? FirstUnusedColumn(uint index)
    {
        var used = GetUsedColumns(index);
        // For example, columns A, B and C with COLUMN = A and COL1 = B give C for row 2; the
        // result is null once every column is taken.
        return GetCurrentColumns().FirstOrDefault(c => !used.Contains(c));
    }

    /// <summary>Rebuilds the option lists of all column dropdowns, each one only shows the columns that are neither missing in the list nor already chosen by one of the rows above</summary>
    void RefreshColumnDropdownOptions()
    {
        if (_refreshingColumns)
            return;

        _refreshingColumns = true;
        try
        {
            // Dropdowns are walked from top to bottom, so each one excludes the choices of the
            // rows above it and never those below.
            var allColumns = GetCurrentColumns();
            var used = new List<string>();
            ApplyColumnExclusion("COLUMN", allColumns, used);
            for (uint i = 1; i <= _filters; i++)
                ApplyColumnExclusion($"COL{i}", allColumns, used);
        }
        finally
        {
            _refreshingColumns = false;
        }
    }

    void ApplyColumnExclusion(string fieldName, string[] allColumns, List<string> used)
    {
        if (GetField(fieldName) is not FieldDropdown dropdown)
            return;

        var selected = dropdown.GetValue() as string;

        // The order of allColumns is kept: columns A, B and C with A already used allow B and C.
        var allowed = allColumns.Where(c => !used.Contains(c)).ToArray();

        // Keep the current selection unless it is missing or already used, then take the first free column
        string? preferred = null;
        if (!string.IsNullOrEmpty(selected) && Array.IndexOf(allColumns, selected) >= 0 && !used.Contains(selected))
            preferred = selected;
        else if (allowed.Length > 0)
            preferred = allowed[0];

        // SetOptions runs only when the allowed set differs from the one last applied to this
        // field.
        if ((!_appliedColumnOptions.TryGetValue(fieldName, out var applied) || !applied.SequenceEqual(allowed)))
        {
            dropdown.SetOptions(allowed, preferred);
            _appliedColumnOptions[fieldName] = allowed;
        }

        // The kept or newly chosen column is passed on as used, so later rows cannot offer it.
        if (!string.IsNullOrEmpty(preferred))
            used.Add(preferred);
    }

    void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the cache makes every dropdown take the new list's columns, even when the
        // arrays happen to match the old ones.
        _appliedColumnOptions.Clear();
        RefreshColumnDropdownOptions();
        // Passing refresh as true also calls UpdateAfterContentChange for each input whose check
        // changed.
        UpdateValueCheck("COLUMN", "VALUE", refresh: true);
        for (uint i = 1; i <= _filters; i++)
            UpdateValueCheck($"COL{i}", $"VAL{i}", refresh: true);
    }

    #region Growable block stuff

    FieldPath CreatePathIconField(bool add)
    {
        var icon = new FieldPath(add ? AddPathIcon : DeletePathIcon, 16, 16)
        {
            Control = { Cursor = Cursors.Arrow, ToolTip = add ? Loc("_General_FilterAddCondition") : Loc("_General_FilterDeleteCondition") }
        };

        icon.Control.MouseEnter += OnPathIconMouseEnter;
        icon.Control.MouseLeave += OnPathIconMouseLeave;

        if (add)
            icon.Control.MouseLeftButtonDown += OnAddPathIconMouseLeftButtonDown;
        else
            icon.Control.MouseLeftButtonDown += OnDeletePathIconMouseLeftButtonDown;

        return icon;
    }

    void OnPathIconMouseEnter(object sender, MouseEventArgs e)
    {
        // Hovering halves the icon's opacity and leaving restores it to 1; both handlers act only
        // when the sender is a Viewbox.
        if (sender is Viewbox icon)
            icon.Opacity = 0.5;
    }

    void OnPathIconMouseLeave(object sender, MouseEventArgs e)
    {
        if (sender is Viewbox icon)
            icon.Opacity = 1;
    }

    void OnAddPathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Viewbox)
        {
            GetField("DELICO").Control.Visibility = Visibility.Visible;
            // The counter is raised and stored before the row is built, so AppendFilterRow and
            // FirstUnusedColumn both see the new index.
            State.Set("FILTERS", (++_filters).ToString());
            AppendFilterRow(_filters, GetCurrentColumns());

            // Select the first column that is neither missing in the list nor already chosen in a row above
            if (FirstUnusedColumn(_filters) is string freeColumn && !string.IsNullOrEmpty(freeColumn))
                SetFieldValue(freeColumn, $"COL{_filters}");

            // After adding a row, the shared option lists tighten up - refresh them now
            RefreshColumnDropdownOptions();
            UpdateAfterContentChange();
        }
        e.Handled = true;
    }

    void OnDeletePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Viewbox && _filters > 0)
        {
            // Only the last row is removed, which keeps the row numbering from 1 to _filters free
            // of gaps.
            var input = GetInput($"VAL{_filters}");
            if (input != null)
            {
                if (input.IsConnected())
                {
                    // A connected block is detached and BumpAwayFrom is called before the input is
                    // removed.
                    var target = input.Connection.TargetConnection;
                    input.Connection.Disconnect();
                    target.BumpAwayFrom(input.Connection);
                }

                // The counter shrinks before RemoveInput, so the refresh loops below no longer
                // visit the removed row.
                State.Set("FILTERS", (--_filters).ToString());
                if (_filters == 0)
                    GetField("DELICO").Control.Visibility = Visibility.Hidden;

                RemoveInput(input.Name, true);
                // Clearing the cache lets the column freed by the removed row reappear in the
                // remaining dropdowns.
                _appliedColumnOptions.Clear();
                RefreshColumnDropdownOptions();
                UpdateAfterContentChange();
            }
        }
        e.Handled = true;
    }

    /// <summary>
    /// Matches names such as my_col1; names starting with a digit or holding spaces, and reserved
    /// Lua words, do not match.
    /// </summary>
    static bool IsLuaIdentifier(string value) => Regex.IsMatch(value, "^[A-Za-z_][A-Za-z0-9_]*$") && !PBGetDataflowParameterNeighborItemBlockBase.LuaReservedWords.Contains(value);

    #endregion
}
