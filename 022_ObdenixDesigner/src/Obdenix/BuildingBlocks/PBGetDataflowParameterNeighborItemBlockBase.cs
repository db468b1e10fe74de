/*
 * Shared base for blocks that read a neighbouring dataflow row or test whether one exists,
 * narrowed by an optional list of "column = value" filters. Data lists the columns as
 * "name~type|…", parsed once into a name-to-type map that drives every column dropdown, the output
 * type and each filter input's type check. The filter count persists in state key FILTERS: the
 * constructor rebuilds that many rows, and the add and delete icons append or remove the last row
 * while keeping the count in sync. GenerateCode turns the rows into a Lua table literal and emits
 * either item.<FunctionName>(…) with an optional column access, or item.<FunctionName>exists(…)
 * for the existence variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
    public abstract class PBGetDataflowParameterNeighborItemBlockBase : Block
    {
        /// <summary>
        /// Path geometry strings rendered by CreatePathIconField for the add and delete buttons.
        /// </summary>
        private const string AddPathIcon = "M75.429,34.286H61.715v27.429H34.286v13.714h27.429v27.43h13.714v-27.43h27.429V61.715H75.429V34.286z M109.715,0H27.429    C12.28,0,0,12.281,0,27.429v82.286c0,15.149,12.28,27.429,27.429,27.429h82.286c15.149,0,27.429-12.28,27.429-27.429V27.429    C137.144,12.281,124.864,0,109.715,0z M123.43,102.858c0,11.361-9.21,20.572-20.571,20.572H34.286    c-11.361,0-20.571-9.21-20.571-20.572V34.286c0-11.361,9.21-20.572,20.571-20.572h68.573c11.361,0,20.571,9.21,20.571,20.572    V102.858z";
        private const string DeletePathIcon = "m109.715,0h-82.286c-15.149,0-27.429,12.281-27.429,27.429v82.287c0,15.148 12.28,27.428 27.429,27.428h82.286c15.148,0 27.429-12.28 27.429-27.428v-82.287c0-15.148-12.28-27.429-27.429-27.429zm13.715,102.858c0,11.362-9.21,20.572-20.572,20.572h-68.572c-11.361,0-20.571-9.21-20.571-20.572v-68.572c0-11.361 9.21-20.572 20.571-20.572h68.572c11.362,0 20.572,9.21 20.572,20.572v68.572zm-36.604-61.545l-18.254,18.254-18.255-18.254-9.127,9.127 18.254,18.254-18.254,18.254 9.127,9.126 18.254-18.253 18.254,18.253 9.127-9.126-18.253-18.254 18.254-18.254-9.127-9.127z";
        /// <summary>
        /// Column names offered by every dropdown; the first one is the default selection.
        /// </summary>
        private readonly string[] _columns;
        /// <summary>
        /// Maps each column name to its type, which is null when the data entry had no '~' part.
        /// </summary>
        private readonly Dictionary<string, string> _columnTypes;
        /// <summary>
        /// Number of filter rows currently on the block, always written back to FILTERS whenever it
        /// changes.
        /// </summary>
        private uint _filters;

        protected PBGetDataflowParameterNeighborItemBlockBase(Workspace workspace, string typeName, string id, string data, string state)
            : base(workspace, typeName, id, data, state)
        {
            _columnTypes = ParseColumns(data);
            _columns = _columnTypes.Keys.ToArray();

            // A missing or non-numeric FILTERS value starts the block with zero filters.
            if (!uint.TryParse(State.Get("FILTERS"), out _filters))
                _filters = 0u;

            // Writes the count back so the state always holds a normalized number, even on first
            // creation.
            State.Set("FILTERS", _filters.ToString());

            // Existence checks get no column picker, only the header and the add/delete icons.
            if (IsExistsCheck)
            {
                AppendDummyInput()
                    .AppendField(HeaderLabel)
                    .AppendField(CreatePathIconField(true))
                    .AppendField(CreatePathIconField(false), "DELICO");
            }
            else
            {
                var columnField = _columns.Length > 0
                    ? new FieldDropdown(_columns, _columns[0])
                    : new FieldDropdown(Array.Empty<string>());
                AppendDummyInput()
                    .AppendField(Loc("_General_Get_1"))
                    .AppendField(columnField, "GETCOLUMN")
                    .AppendField(HeaderLabel)
                    .AppendField(CreatePathIconField(true))
                    .AppendField(CreatePathIconField(false), "DELICO");

                // Changing the selected column re-types the output and refreshes the block.
                if (GetField("GETCOLUMN") is FieldDropdown getDropdown)
                    getDropdown.Control.SelectionChanged += (s, e) => UpdateOutputType(refresh: true);
            }

            // With no filter rows there is nothing to delete, so the delete icon starts hidden.
            if (_filters == 0u)
                GetField("DELICO").Control.Visibility = Visibility.Hidden;

            // Rebuilds the saved rows as COL0/VAL0 … so that the field names line up with the
            // persisted count.
            for (uint i = 0; i < _filters; i++)
                AppendFilterRow(i);

            SetColour(Constants.BlocksHueGetList);
            // refresh is false here, so construction does not trigger UpdateAfterContentChange;
            // only the selection handlers do.
            UpdateOutputType(refresh: false);
            SetToolTip(ToolTipText);
        }

        protected abstract string FunctionName { get; }

        protected abstract string HeaderLabel { get; }

        protected abstract string ToolTipText { get; }

        protected virtual bool IsExistsCheck => false;

        /// <summary>
        /// With one filter on column Name whose input generates v, and GETCOLUMN set to Price, a
        /// next-row block yields item.nextitem({ Name = v }).Price.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            var conditions = new List<string>();

            for (uint index = 0u; index < _filters; index++)
            {
                var column = GetFieldValue($"COL{index}") as string;
                var valueCode = Blockx.Lua.ValueToCode(this, $"VAL{index}", Order.None);
                // A row with no column or no generated value is left out of the table instead of
                // being emitted as a condition.
                if (!string.IsNullOrEmpty(column) && !string.IsNullOrEmpty(valueCode))
                {
                    // Keys that are not plain Lua identifiers, such as "my col" or "end", use
                    // bracket syntax with a quoted string.
                    var keyCode = IsLuaIdentifier(column) ? column : $"[{Blockx.Lua.Quote(column)}]";
                    conditions.Add($"{keyCode} = {valueCode}");
                }
            }

            // With no usable conditions the call gets no argument, for example
            // item.previousitem().
            var itemArg = conditions.Count > 0 ? $"{{ {string.Join(", ", conditions)} }}" : string.Empty;

            // Existence variants append "exists" to the base function name and never access a
            // column.
            if (IsExistsCheck)
                return ($"item.{FunctionName}exists({itemArg})", Order.None);

            var selectedColumn = GetFieldValue("GETCOLUMN") as string;
            var access = string.Empty;
            // With no column selected, the access suffix stays empty and the whole row returned by
            // the call is the block's value.
            if (!string.IsNullOrEmpty(selectedColumn))
                access = IsLuaIdentifier(selectedColumn) ? $".{selectedColumn}" : $"[{Blockx.Lua.Quote(selectedColumn)}]";

            return ($"item.{FunctionName}({itemArg}){access}", Order.None);
        }

        /// <summary>
        /// Existence checks output Boolean, and a selected column with a known type outputs that
        /// type. Otherwise SetOutput is called with no type argument.
        /// </summary>
        private void UpdateOutputType(bool refresh)
        {
            if (IsExistsCheck)
            {
                SetOutput(true, "Boolean");
            }
            else if (GetFieldValue("GETCOLUMN") is string column
                     && _columnTypes.TryGetValue(column, out var type)
                     && !string.IsNullOrEmpty(type))
                SetOutput(true, type);
            else
                SetOutput(true);

            // Only the selection handlers pass true; the constructor passes false.
            if (refresh)
                UpdateAfterContentChange();
        }

        /// <summary>
        /// Each row is a value input VALn carrying a column dropdown COLn and "=". The first row is
        /// labelled "where" and every later row "and".
        /// </summary>
        private void AppendFilterRow(uint index)
        {
            var valueName = $"VAL{index}";
            var columnFieldName = $"COL{index}";
            var columnField = _columns.Length > 0
                ? new FieldDropdown(_columns, _columns[0])
                : new FieldDropdown(Array.Empty<string>());

            AppendValueInput(valueName)
                .AppendField(Loc(index == 0u ? "_General_Where" : "_General_And2"))
                .AppendField(columnField, columnFieldName)
                .AppendField("=");

            // This runs after AppendValueInput because HookColumnField looks the dropdown and
            // input up by name.
            HookColumnField(columnFieldName, valueName);
        }

        private void HookColumnField(string columnFieldName, string valueInputName)
        {
            if (GetField(columnFieldName) is FieldDropdown dropdown)
            {
                dropdown.Control.SelectionChanged += (s, e) => UpdateValueCheck(columnFieldName, valueInputName, refresh: true);
            }

            UpdateValueCheck(columnFieldName, valueInputName, refresh: false);
        }

        /// <summary>
        /// Restricts the row's value input to the chosen column's type. An unknown or untyped
        /// column leaves the existing check unchanged, and no refresh happens.
        /// </summary>
        private void UpdateValueCheck(string columnFieldName, string valueInputName, bool refresh)
        {
            var input = GetInput(valueInputName);
            if (input == null)
                return;

            if (GetFieldValue(columnFieldName) is string column
                && _columnTypes.TryGetValue(column, out var type)
                && !string.IsNullOrEmpty(type))
            {
                input.SetCheck(type);
                if (refresh)
                    UpdateAfterContentChange();
            }
        }

        private FieldPath CreatePathIconField(bool add)
        {
            // Both icons are drawn at 16×16. The add and delete handlers are told apart only by
            // which one gets attached below.
            var field = new FieldPath(add ? AddPathIcon : DeletePathIcon, 16d, 16d)
            {
                Control =
                {
                    Cursor = Cursors.Arrow,
                    ToolTip = add ? Loc("_General_FilterAddCondition") : Loc("_General_FilterDeleteCondition"),
                }
            };
            field.Control.MouseEnter += OnPathIconMouseEnter;
            field.Control.MouseLeave += OnPathIconMouseLeave;
            if (add)
                field.Control.MouseLeftButtonDown += OnAddPathIconMouseLeftButtonDown;
            else
                field.Control.MouseLeftButtonDown += OnDeletePathIconMouseLeftButtonDown;
            return field;
        }

        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Viewbox vb)
                vb.Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Viewbox vb)
                vb.Opacity = 1.0;
        }

        private void OnAddPathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The count is incremented before AppendFilterRow, so with 2 filters the new row
            // becomes index 2 (COL2/VAL2) and FILTERS becomes "3".
            if (sender is Viewbox)
            {
                GetField("DELICO").Control.Visibility = Visibility.Visible;
                State.Set("FILTERS", (++_filters).ToString());
                AppendFilterRow(_filters - 1u);
                UpdateAfterContentChange();
            }
            // The click is marked handled even when the sender is not a Viewbox.
            e.Handled = true;
        }

        private void OnDeletePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the last row is removed, which keeps the remaining row names contiguous from 0.
            if (sender is Viewbox && _filters > 0u)
            {
                var index = _filters - 1u;
                var valueInput = GetInput($"VAL{index}");
                if (valueInput != null)
                {
                    if (valueInput.IsConnected())
                    {
                        // The attached block is disconnected and bumped away first, so it stays in
                        // the workspace instead of going away with the input.
                        var connection = valueInput.Connection.TargetConnection;
                        valueInput.Connection.Disconnect();
                        connection.BumpAwayFrom(valueInput.Connection);
                    }

                    // The count drops before the input is removed; reaching zero hides the delete
                    // icon again.
                    State.Set("FILTERS", (--_filters).ToString());
                    if (_filters == 0u)
                        GetField("DELICO").Control.Visibility = Visibility.Hidden;

                    // The row's column dropdown was appended to this value input, so removing the
                    // input removes the whole row.
                    RemoveInput(valueInput.Name);
                    UpdateAfterContentChange();
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// "Name~String|Price~Number|Name~Boolean|Note" yields Name→String, Price→Number and
        /// Note→null. The second Name is ignored because the first occurrence wins, and empty parts
        /// or empty names are skipped.
        /// </summary>
        private static Dictionary<string, string> ParseColumns(string data)
        {
            var columns = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(data))
                return columns;

            foreach (var part in data.Split('|'))
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                var tokens = part.Split('~');
                var name = tokens[0];
                if (!string.IsNullOrEmpty(name) && !columns.ContainsKey(name))
                    columns[name] = tokens.Length > 1 ? tokens[1] : null;
            }
            return columns;
        }

        /// <summary>
        /// Any column name in this set is treated as a non-identifier and therefore emitted in
        /// bracket form.
        /// </summary>
        internal static readonly HashSet<string> LuaReservedWords = new HashSet<string>(StringComparer.Ordinal)
        {
            "and", "break", "do", "else", "elseif", "end", "false", "for", "function", "goto", "if",
            "in", "local", "nil", "not", "or", "repeat", "return", "then", "true", "until", "while",
        };

        private static bool IsLuaIdentifier(string value)
        {
            // Matches names usable as plain Lua table keys: a letter or underscore, then letters,
            // digits or underscores, and not a reserved Lua word.
            return Regex.IsMatch(value, "^[A-Za-z_][A-Za-z0-9_]*$") && !LuaReservedWords.Contains(value);
        }
    }

    /// <summary>
    /// Returns the next row, or one of its columns when a column is selected.
    /// </summary>
    [TypeName("pb_get_dataflow_parameter_next_item")]
    [BlockDescription("Script is executed row by row. Returns the next row of the dataflow (or nil if there is none). An optional filter (column = value) returns the next matching row.", "Any", "FILTERS:Number", "<block type=\"pb_get_dataflow_parameter_next_item\" />", "Just available in Dataflow scripts: Add Column, Update Column, Filter")]
    public class PBGetDataflowParameterNextItemBlock : PBGetDataflowParameterNeighborItemBlockBase
    {
        public PBGetDataflowParameterNextItemBlock(Workspace workspace, string typeName, string id, string data, string state)
            : base(workspace, typeName, id, data, state)
        {
        }

        protected override string FunctionName => "nextitem";

        protected override string HeaderLabel => Loc("_General_FromNextRow");

        protected override string ToolTipText => Loc("_General_PBGetNextItemBlock_ToolTip");
    }

    [TypeName("pb_get_dataflow_parameter_next_item_exists")]
    [BlockDescription("Script is executed row by row. Returns true if a next row exists in the dataflow. An optional filter (column = value) checks for a next matching row. Use it to guard a 'get column from next row' access.", "Boolean", "FILTERS:Number", "<block type=\"pb_get_dataflow_parameter_next_item_exists\" />", "Just available in Dataflow scripts: Add Column, Update Column, Filter")]
    public class PBGetDataflowParameterNextItemExistsBlock : PBGetDataflowParameterNeighborItemBlockBase
    {
        public PBGetDataflowParameterNextItemExistsBlock(Workspace workspace, string typeName, string id, string data, string state)
            : base(workspace, typeName, id, data, state)
        {
        }

        /// <summary>
        /// Uses the same base name as the next-row getter; IsExistsCheck makes the base emit
        /// item.nextitemexists(...) with a Boolean output.
        /// </summary>
        protected override string FunctionName => "nextitem";

        protected override bool IsExistsCheck => true;

        protected override string HeaderLabel => Loc("_General_NextRowExists");

        protected override string ToolTipText => Loc("_General_PBNextItemExistsBlock_ToolTip");
    }

    [TypeName("pb_get_dataflow_parameter_previous_item")]
    [BlockDescription("Script is executed row by row. Returns the previous row of the dataflow (or nil if there is none). An optional filter (column = value) returns the previous matching row.", "Any", "FILTERS:Number", "<block type=\"pb_get_dataflow_parameter_previous_item\" />", "Just available in Dataflow scripts: Add Column, Update Column, Filter")]
    public class PBGetDataflowParameterPreviousItemBlock : PBGetDataflowParameterNeighborItemBlockBase
    {
        public PBGetDataflowParameterPreviousItemBlock(Workspace workspace, string typeName, string id, string data, string state)
            : base(workspace, typeName, id, data, state)
        {
        }

        /// <summary>
        /// Emits calls to item.previousitem, mirroring the next-row block.
        /// </summary>
        protected override string FunctionName => "previousitem";

        protected override string HeaderLabel => Loc("_General_FromPreviousRow");

        protected override string ToolTipText => Loc("_General_PBGetPreviousItemBlock_ToolTip");
    }

    [TypeName("pb_get_dataflow_parameter_previous_item_exists")]
    [BlockDescription("Script is executed row by row. Returns true if a previous row exists in the dataflow. An optional filter (column = value) checks for a previous matching row. Use it to guard a 'get column from previous row' access.", "Boolean", "FILTERS:Number", "<block type=\"pb_get_dataflow_parameter_previous_item_exists\" />", "Just available in Dataflow scripts: Add Column, Update Column, Filter")]
    public class PBGetDataflowParameterPreviousItemExistsBlock : PBGetDataflowParameterNeighborItemBlockBase
    {
        public PBGetDataflowParameterPreviousItemExistsBlock(Workspace workspace, string typeName, string id, string data, string state)
            : base(workspace, typeName, id, data, state)
        {
        }

        /// <summary>
        /// Combined with IsExistsCheck, this produces item.previousitemexists(...).
        /// </summary>
        protected override string FunctionName => "previousitem";

        protected override bool IsExistsCheck => true;

        protected override string HeaderLabel => Loc("_General_PreviousRowExists");

        protected override string ToolTipText => Loc("_General_PBPreviousItemExistsBlock_ToolTip");
    }
}
