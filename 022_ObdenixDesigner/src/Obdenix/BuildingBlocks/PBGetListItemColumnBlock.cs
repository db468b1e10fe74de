using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Common.Helpers;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// This block is used to access one or multiple values of a give list element ("_General_Line").
    /// </summary>
    [BlockDescription("Reads a column of a list element (first/last line).", "String|Number|Boolean", "LIST:Enum, COLUMN:Enum, INDEX:Enum(FIRST|LAST)", "<block type=\"pb_get_listitem_column\" data=\"True~False\"><field name=\"LIST\">DF_Cancel</field><field name=\"COLUMN\">buttonName</field><field name=\"INDEX\">FIRST</field></block>")]
    [TypeName("pb_get_listitem_column")]
    public class PBGetListItemColumnBlock : ListBlock
    {
        /// <summary>
        /// This maps each column of the current list to its .NET type. It is rebuilt whenever the
        /// list changes and is read to set the output check type.
        /// </summary>
        private IReadOnlyDictionary<string, Type> _columnTypeMap;

        private string[] _columns;

        public PBGetListItemColumnBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            (bool showOnlyNonEmptyLists, bool showOnlyNonEmptyFields) = DataHelper.SplitData(data, true, true);

            Lists = DataHelper.GetListNames(showOnlyNonEmptyLists, showOnlyNonEmptyFields, true);
            string selectedList = null;
            FieldDropdown listNameField = null;

            string selectedColumn = null;
            Type selectedColumnType = null;
            FieldDropdown columnNameField = null;

            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
                listNameField = new FieldDropdown([]);
            }
            else
            {
                selectedList = Lists[0];
                listNameField = new FieldDropdown(Lists, selectedList);

                // The list handler is attached only when lists exist. With no lists there is
                // nothing to switch between, and _columnTypeMap stays null.
                listNameField.Control.SelectionChanged += OnListFieldSelectionChanged;

                _columnTypeMap = DataHelper.GetListColumnTypeMap(selectedList);
                _columns = [.. _columnTypeMap.Select(kvp => kvp.Key)];

                // _columns comes from the map's keys. If the selected list has no columns, the
                // block is marked invalid and the column dropdown is left empty.
                if (_columns == null || _columns.Length == 0)
                {
                    SetIsValid(false);
                    columnNameField = new FieldDropdown([]);
                }
                else
                {
                    selectedColumn = _columns[0];
                    selectedColumnType = _columnTypeMap[selectedColumn];
                    columnNameField = new FieldDropdown(_columns, selectedColumn);
                }

                // When lists exist, columnNameField is set on both branches above, so attaching
                // the handler here cannot hit null. With no lists, the handler is never attached,
                // and columnNameField reaches the input as null.
                columnNameField.Control.SelectionChanged += OnColumnFieldSelectionChanged;
            }

            Input input = AppendDummyInput()
                .AppendField(Loc("_General_FromList"))
                .AppendField(listNameField, "LIST")
                .AppendField(Loc("_General_InColumn"))
                .AppendField(columnNameField, "COLUMN")
                .AppendField(Loc("_General_Get_1"));

            OptionList options = new OptionList();
            options.Add(Loc("_General_FirstRow"), "FIRST");
            options.Add(Loc("_General_LastRow"), "LAST");
            input.AppendFieldDropdown(options, "INDEX");


            SetColour(Constants.BlocksHueGetList);

            // Output is of the type which matches the selected column name
            // (default setting to prevent error in blockly! Will be changed to correct type when the block is loaded)
            SetOutput(true, DataHelper.ConvertTypeToCheckType(selectedColumnType));
            SetToolTip(Loc("_General_GetStringColumnInTheSpecifiedList_"));
        }

        /// <summary>
        /// Fills the column dropdown with the content of the named list when the list is selected in the list dropdown.
        /// </summary>
        /// <param name="sender">The component that has been changed.</param>
        /// <param name="e">Arguments that hold the new content of the dropdown.</param>
        private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listNameField = GetField("LIST") as FieldDropdown;
            string newListName = (string)listNameField.GetValue();

            var columnNameField = GetField("COLUMN") as FieldDropdown;
            // The current column is read before the options are replaced, so it can be kept if the
            // new list has a column with the same name.
            string columnName = (string)columnNameField.GetValue();

            _columnTypeMap = DataHelper.GetListColumnTypeMap(newListName);
            _columns = [.. _columnTypeMap.Select(kvp => kvp.Key)];

            // Selects the first item of the newly calculated columns if the current selected value is not contained in the column names.
            columnNameField.SetOptions(_columns, _columns.Contains(columnName) ? columnName : null);

            // The output type is read again after SetOptions, because the selection may have
            // changed to the first column or to none.
            string selectedColumn = (string)columnNameField.GetValue();
            // If the selection is null or not in the map, the output check is left as it was.
            if (selectedColumn != null && _columnTypeMap.ContainsKey(selectedColumn))
            {
                Type selectedColumnType = _columnTypeMap[selectedColumn];
                SetOutput(true, DataHelper.ConvertTypeToCheckType(selectedColumnType));
            }
        }

        /// <summary>
        /// Seta the output type w.r.t. the selected column type.
        /// Resetting from the options will be noticed to not recursively changing the output type.
        /// </summary>
        /// <param name="sender">The component that has been changed.</param>
        /// <param name="e">Arguments that hold the new content of the dropdown.</param>
        private void OnColumnFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var columnNameField = GetField("COLUMN") as FieldDropdown;

            // SelectionChanged also fires while SetOptions refills the dropdown. Skipping it then
            // leaves OnListFieldSelectionChanged as the only place that sets the output during a
            // list switch.
            if (!columnNameField!.ResettingOptions)
            {
                string columnName = (string)GetFieldValue("COLUMN");

                // A ContainsKey check guards the map lookup against names that the current list
                // does not have.
                if (columnName != null && _columnTypeMap.ContainsKey(columnName))
                {
                    Type columnType = _columnTypeMap?[columnName];
                    SetOutput(true, DataHelper.ConvertTypeToCheckType(columnType));
                }
            }
        }

        /// <summary>
        /// Generates the code to retrieve the given column from the given item from the given list.
        /// That code looks like this: "data.<listName>[index].columnName".
        /// </summary>
        /// <returns></returns>
        public override CodeInfo GenerateCode()
        {
            string listName = (string)GetFieldValue("LIST");
            string index = (string)GetFieldValue("INDEX");
            string columnName = (string)GetFieldValue("COLUMN");

            // A missing list or column yields the empty string literal, whatever the column's type
            // would have been.
            if (listName.IsNullOrEmpty() || columnName.IsNullOrEmpty())
            {
                return ("''", Order.Atomic);
            }

            if (NameHelper.IsValidIdentifierName(columnName))
            {
                // FIRST or LAST is lowercased into a member name, for example
                // data.Orders.first.Total.
                return ($"data.{listName}.{index.ToLowerInvariant()}.{columnName}", Order.Atomic);
            }
            else
            {
                return ($"data.{listName}.{index.ToLowerInvariant()}['{columnName}']", Order.Atomic);
            }
        }
    }


    /// <summary>
    /// This block is used to access one or multiple values a line with a given index. The index is given as a value via the value slot of this block.
    /// </summary>
    [BlockDescription("Reads a column of a list element at a specific line (index).", "String|Number|Boolean", "LIST:Enum, ROW:Number, COLUMN:Enum", "<block type=\"pb_get_listitem_column_index\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field><field name=\"COLUMN\">Actual</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value></block>")]
    [TypeName("pb_get_listitem_column_index")]
    public class PBGetListItemColumnIndexBlock : ListBlock
    {
        /// <summary>
        /// This holds the column types of the current list and is refreshed on every list change so
        /// the output check follows the chosen column.
        /// </summary>
        private IReadOnlyDictionary<string, Type> _columnTypeMap;

        private string[] _columns;

        public static bool ReplaceList(string oldName, string newName)
        {
            return false;
        }

        public PBGetListItemColumnIndexBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            (bool showOnlyNonEmptyLists, bool showOnlyNonEmptyFields) = DataHelper.SplitData(data, true, true);

            // The third argument is always true. The first two come from the block's data string,
            // and both default to true.
            Lists = DataHelper.GetListNames(showOnlyNonEmptyLists, showOnlyNonEmptyFields, true);
            string selectedList = null;
            FieldDropdown listNameField = null;
            
            string selectedColumn = null;
            Type selectedColumnType = null;
            FieldDropdown columnNameField = null;

            // Without lists, the block is marked invalid. Neither selection handler is attached,
            // and the column field stays null.
            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
                listNameField = new FieldDropdown([]);
            }
            else
            {
                selectedList = Lists[0];
                listNameField = new FieldDropdown(Lists, selectedList);
                
                listNameField.Control.SelectionChanged += OnListFieldSelectionChanged;

                _columnTypeMap = DataHelper.GetListColumnTypeMap(selectedList);
                _columns = [.. _columnTypeMap.Select(kvp => kvp.Key)];

                // An empty column set marks the block invalid but still builds an empty dropdown,
                // so the handler below always has a field to attach to.
                if (_columns == null || _columns.Length == 0)
                {
                    SetIsValid(false);
                    columnNameField = new FieldDropdown([]);
                }
                else
                {
                    selectedColumn = _columns[0];
                    selectedColumnType = _columnTypeMap[selectedColumn];

                    columnNameField = new FieldDropdown(_columns, selectedColumn);
                }

                columnNameField.Control.SelectionChanged += OnColumnFieldSelectionChanged;
            }

            // A number-checked value slot supplies the row index, unlike the FIRST/LAST option
            // field in the first/last block.
            Input input = AppendValueInput("INDEX")
                .SetCheck("Number")
                .AppendField(Loc("_General_FromList"))
                .AppendField(listNameField, "LIST")
                .AppendField(Loc("_General_InColumn"))
                .AppendField(columnNameField, "COLUMN")
                .AppendField(Loc("_General_GetRow_"));

            SetColour(Constants.BlocksHueGetList);

            // Output is of the type which matches the selected column name
            // (default setting to prevent error of input chaining with replaced block)
            SetOutput(true, DataHelper.ConvertTypeToCheckType(selectedColumnType));
            SetToolTip(Loc("_General_GetColumnInTheSpecifiedList_"));
        }

        /// <summary>
        /// Fills the column dropdown with the content of the named list when the list is selected in the list dropdown.
        /// </summary>
        /// <param name="sender">The component that has been changed.</param>
        /// <param name="e">Arguments that hold the new content of the dropdown.</param>
        private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listNameField = GetField("LIST") as FieldDropdown;
            string newListName = (string)listNameField.GetValue();

            var columnNameField = GetField("COLUMN") as FieldDropdown;
            string columnName = (string)columnNameField.GetValue();

            // The map and column array are replaced before SetOptions, because the column handler
            // that fires during the reset reads _columnTypeMap.
            _columnTypeMap = DataHelper.GetListColumnTypeMap(newListName);
            _columns = [.. _columnTypeMap.Select(kvp => kvp.Key)];

            // Selects the first item of the newly calculated columns if the current selected value is not contained in the column names.
            columnNameField.SetOptions(_columns, _columns.Contains(columnName) ? columnName : null);

            
            // The selection is read again after SetOptions, because the previous column may not
            // exist in the new list.
            string selectedColumn = (string)columnNameField.GetValue();
            if (selectedColumn != null && _columnTypeMap.ContainsKey(selectedColumn))
            {
                Type selectedColumnType = _columnTypeMap[selectedColumn];
                SetOutput(true, DataHelper.ConvertTypeToCheckType(selectedColumnType));
            }
        }

        /// <summary>
        /// Seta the output type w.r.t. the selected column type.
        /// Resetting from the options will be noticed to not recursively changing the output type.
        /// </summary>
        /// <param name="sender">The component that has been changed.</param>
        /// <param name="e">Arguments that hold the new content of the dropdown.</param>
        private void OnColumnFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var columnNameField = GetField("COLUMN") as FieldDropdown;

            // Selection events raised while SetOptions resets the options are ignored. The list
            // handler sets the output type itself afterwards.
            if (!columnNameField!.ResettingOptions)
            {
                string columnName = (string)GetFieldValue("COLUMN");

                if (columnName != null && _columnTypeMap.ContainsKey(columnName))
                {
                    Type columnType = _columnTypeMap?[columnName];
                    SetOutput(true, DataHelper.ConvertTypeToCheckType(columnType));
                }
            }
        }

        /// <summary>
        /// Generates the code to retrieve the given column from the given item from the given list.
        /// That code looks like this: "data.<listName>[index].columnName".
        /// </summary>
        /// <returns></returns>
        public override CodeInfo GenerateCode()
        {
            // A missing INDEX value falls back to row 0 in the generated path.
            string index = Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";
            string listName = (string)GetFieldValue("LIST");
            string columnName = (string)GetFieldValue("COLUMN");

            if (listName.IsNullOrEmpty() || columnName.IsNullOrEmpty())
            {
                return ("''", Order.Atomic);
            }

            if (NameHelper.IsValidIdentifierName(columnName))
            {
                // For example, list Kpis, index i and column Actual give data.Kpis[i].Actual.
                return ($"data.{listName}[{index}].{columnName}", Order.Atomic);
            }
            else
            {
                return ($"data.{listName}[{index}]['{columnName}']", Order.Atomic);
            }
        }
    }
}
