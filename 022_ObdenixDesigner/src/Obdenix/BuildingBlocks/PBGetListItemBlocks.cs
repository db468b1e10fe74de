using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Common.Helpers;
using Obdenix.Localization;
using System;
using System.Linq;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// The PBGetListItemIndexBlock is NOT USED ANYMORE. It is the "old" variant of PBGetListItemColumnIndexBlock.
    /// </summary>
    [BlockDescription("Not used anymore - use pb_get_listitem_column_index instead")]
    [TypeName("pb_get_listitem_index")]
    public class PBGetListItemIndexBlock : ListBlock
    {
        /// <summary>
        /// This block takes no data string. It always asks DataHelper with fixed arguments, so it
        /// never filters lists the way the newer blocks do.
        /// </summary>
        public PBGetListItemIndexBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            // No empty lists should be available so only asking for non empty lists
            Lists = DataHelper.GetListNames(true, true, true);

            // The index comes from a value slot with no type check. Unlike the number and string
            // index variants, any block can be plugged in here.
            Input input = AppendValueInput("INDEX")
                .AppendField(Loc("_General_FromList"))
                .AppendFieldDropdown(Lists, "LIST")
                .AppendField(Loc("_General_GetRow_"));

            SetColour(Constants.BlocksHueGetList);

            // Output is any ListItem
            SetOutput(true, "ListItem");
            SetToolTip(Loc("_General_RetrieveListElementInTheSpecifiedListAtIndex_"));
        }

        /// <summary>
        /// Generates the code to retrieve the given item from the given list.
        /// That code looks like this: "data.<listName>[index]".
        /// </summary>
        /// <returns></returns>
        public override CodeInfo GenerateCode()
        {
            // When nothing is plugged into the INDEX slot, the generated code falls back to index
            // 0, so an empty slot still produces valid script text.
            string index = Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";
            string listName = (string)GetFieldValue("LIST");

            // The list name goes into the script unchanged and without quotes. That only works
            // because the LIST dropdown offers nothing but names returned by DataHelper.
            return ($"data.{listName}[{index}]", Order.Atomic);
        }
    }

    /// <summary>
    /// The PBGetListItemNumberColumnBlock is NOT USED ANYMORE. It is the "old" variant of PBGetListItemColumnBlock.
    /// </summary>
    [BlockDescription("Not used anymore")]
    [TypeName("pb_get_listitem_number_column", "pb_get_listitem_number_column_2")]
    public class PBGetListItemNumberColumnBlock : ListBlock
    {
        public PBGetListItemNumberColumnBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            (bool showOnlyNonEmptyLists, bool showOnlyNonEmptyFields) = DataHelper.SplitData(data, true, true);

            Lists = DataHelper.GetListNamesContainingNumberColumns(showOnlyNonEmptyLists, showOnlyNonEmptyFields);
            string selectedList = null;
            FieldDropdown listNameField;

            // If there are no lists with number columns, the block is marked invalid and shows an
            // empty dropdown. selectedList stays null, so the column dropdown below is built from
            // GetListNumberColumnNames(null).
            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
                listNameField = new FieldDropdown([]);
            }
            else
            {
                selectedList = Lists[0];
                listNameField = new FieldDropdown(Lists, selectedList);
            }

            // This handler is attached even when the list dropdown is empty, so the column options
            // can be refilled once a list becomes selectable.
            listNameField.Control.SelectionChanged += OnListFieldSelectionChanged;

            Input input = AppendDummyInput()
                .AppendField(Loc("_General_FromList"))
                .AppendField(listNameField, "LIST")
                .AppendField(Loc("_General_InNumberColumn"))
                .AppendFieldDropdown(DataHelper.GetListNumberColumnNames(selectedList).ToDictionary(k => k, k => k), "COLUMN")
                .AppendField(Loc("_General_Get_1"));

            OptionList options = new OptionList();
            options.Add(Loc("_General_FirstRow"), "FIRST");
            options.Add(Loc("_General_LastRow"), "LAST");
            input.AppendFieldDropdown(options, "INDEX");

            SetColour(Constants.BlocksHueGetList);

            // Output is always a decimal
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_GetNumberColumnInTheSpecifiedList_"));
        }

        /// Generates the code to retrieve the given column from the first or last item of the given list.
        /// That code looks like this: "data.<listName>.first.columnName".
        public override CodeInfo GenerateCode()
        {
            string listName = (string)GetFieldValue("LIST");
            string index = (string)GetFieldValue("INDEX");
            string columnName = (string)GetFieldValue("COLUMN");

            // If no list or no column is selected, the script gets the literal 0, which matches
            // the Number output type, rather than a broken path.
            if (listName.IsNullOrEmpty() || columnName.IsNullOrEmpty())
            {
                return ("0", Order.Atomic);
            }

            // A column name that is a valid identifier uses dot access. Any other name is wrapped
            // in quotes and brackets. For example, column "Net Value" at FIRST in list Sales gives
            // data.Sales.first['Net Value'].
            if (NameHelper.IsValidIdentifierName(columnName))
            {
                // INDEX holds the option value FIRST or LAST. Lowercasing it yields the member
                // name, for example data.Sales.last.Amount.
                return ($"data.{listName}.{index.ToLowerInvariant()}.{columnName}", Order.Atomic);
            }
            else
            {
                return ($"data.{listName}.{index.ToLowerInvariant()}['{columnName}']", Order.Atomic);
            }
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

            // An empty or null list name gives no columns, so DataHelper is never asked about a
            // list that isn't there.
            string[] numberColumnNames = (newListName.IsNullOrEmpty()) ? [] : DataHelper.GetListNumberColumnNames(newListName);

            var columnNameField = GetField("COLUMN") as FieldDropdown;
            // The column dropdown is given the new options only. Which column ends up selected
            // afterwards is left to SetOptions.
            columnNameField.SetOptions(numberColumnNames);
        }
    }

    /// <summary>
    /// The PBGetListItemNumberColumnIndexBlock is NOT USED ANYMORE. It is the "old" variant of PBGetListItemColumnIndexBlock.
    /// </summary>
    [BlockDescription("Not used anymore")]
    [TypeName("pb_get_listitem_number_column_index", "pb_get_listitem_number_column_index_2")]
    public class PBGetListItemNumberColumnIndexBlock : ListBlock
    {
        public PBGetListItemNumberColumnIndexBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            (bool showOnlyNonEmptyLists, bool showOnlyNonEmptyFields) = DataHelper.SplitData(data, true, true);

            Lists = DataHelper.GetListNamesContainingNumberColumns(showOnlyNonEmptyLists, showOnlyNonEmptyFields);
            string selectedList = null;
            FieldDropdown listNameField;

            // The same empty-list rule applies as in the first/last variant: the block is marked
            // invalid and selectedList stays null for the column lookup.
            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
                listNameField = new FieldDropdown([]);
            }
            else
            {
                selectedList = Lists[0];
                listNameField = new FieldDropdown(Lists, selectedList);
            }

            listNameField.Control.SelectionChanged += OnListFieldSelectionChanged;

            // SetCheck("Number") allows only number-typed blocks in the INDEX slot. The fields
            // follow the slot in one chain, so they appear in this order.
            Input input = AppendValueInput("INDEX")
                .SetCheck("Number")
                .AppendField(Loc("_General_FromList"))
                .AppendField(listNameField, "LIST")
                .AppendField(Loc("_General_InNumberColumn"))
                .AppendFieldDropdown(DataHelper.GetListNumberColumnNames(selectedList).ToDictionary(k => k, k => k), "COLUMN")
                .AppendField(Loc("_General_GetRow_"));

            SetColour(Constants.BlocksHueGetList);

            // Output is always a decimal
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_GetNumberColumnInTheSpecifiedList_"));
        }

        /// Generates the code to retrieve the given column from the given item from the given list.
        /// That code looks like this: "data.<listName>[index].columnName".
        public override CodeInfo GenerateCode()
        {
            // An empty INDEX slot falls back to 0, the same as in the untyped index block.
            string index = Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";
            string listName = (string)GetFieldValue("LIST");
            string columnName = (string)GetFieldValue("COLUMN");

            // Returning 0 keeps the generated script consistent with the Number output when the
            // list or column is missing.
            if (listName.IsNullOrEmpty() || columnName.IsNullOrEmpty())
            {
                return ("0", Order.Atomic);
            }

            if (NameHelper.IsValidIdentifierName(columnName))
            {
                return ($"data.{listName}[{index}].{columnName}", Order.Atomic);
            }
            else
            {
                return ($"data.{listName}[{index}]['{columnName}']", Order.Atomic);
            }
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

            // This is the same guard as in the first/last number block: a missing list name yields
            // no columns instead of a DataHelper lookup.
            string[] numberColumnNames = (newListName.IsNullOrEmpty()) ? [] : DataHelper.GetListNumberColumnNames(newListName);

            var columnNameField = GetField("COLUMN") as FieldDropdown;
            columnNameField.SetOptions(numberColumnNames);
        }
    }

    /// <summary>
    /// The PBGetListItemStringColumnBlock is NOT USED ANYMORE. It is the "old" variant of PBGetListItemColumnBlock.
    /// </summary>
    [BlockDescription("Not used anymore")]
    [TypeName("pb_get_listitem_string_column", "pb_get_listitem_string_column_2")]
    public class PBGetListItemStringColumnBlock : ListBlock
    {
        public PBGetListItemStringColumnBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            (bool showOnlyNonEmptyLists, bool showOnlyNonEmptyFields) = DataHelper.SplitData(data, true, true);

            Lists = DataHelper.GetListNamesContainingStringColumns(showOnlyNonEmptyLists, showOnlyNonEmptyFields);
            string selectedList = null;
            FieldDropdown listNameField;

            // If no list has a string column, the block is marked invalid and gets an empty
            // dropdown. selectedList stays null for the column lookup.
            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
                listNameField = new FieldDropdown([]);
            }
            else
            {
                selectedList = Lists[0];
                listNameField = new FieldDropdown(Lists, selectedList);
            }

            listNameField.Control.SelectionChanged += OnListFieldSelectionChanged;

            Input input = AppendDummyInput()
                .AppendField(Loc("_General_FromList"))
                .AppendField(listNameField, "LIST")
                .AppendField(Loc("_General_InStringColumn"))
                .AppendFieldDropdown(DataHelper.GetListStringColumnNames(selectedList).ToDictionary(k => k, k => k), "COLUMN")
                .AppendField(Loc("_General_Get_1"));

            OptionList options = new OptionList();
            options.Add(Loc("_General_FirstRow"), "FIRST");
            options.Add(Loc("_General_LastRow"), "LAST");
            input.AppendFieldDropdown(options, "INDEX");

            SetColour(Constants.BlocksHueGetList);

            // Output is always a String
            SetOutput(true, "String");
            SetToolTip(Loc("_General_GetStringColumnInTheSpecifiedList_"));
        }

        /// Generates the code to retrieve the given column from the first or last item of the given list.
        /// That code looks like this: "data.<listName>.first.columnName".
        public override CodeInfo GenerateCode()
        {
            string index = (string)GetFieldValue("INDEX");
            string listName = (string)GetFieldValue("LIST");
            string columnName = (string)GetFieldValue("COLUMN");

            // The fallback is the empty string literal '' to match the String output type, where
            // the number blocks return 0.
            if (listName.IsNullOrEmpty() || columnName.IsNullOrEmpty())
            {
                return ("''", Order.Atomic);
            }

            if (NameHelper.IsValidIdentifierName(columnName))
            {
                return ($"data.{listName}.{index.ToLowerInvariant()}.{columnName}", Order.Atomic);
            }
            else
            {
                return ($"data.{listName}.{index.ToLowerInvariant()}['{columnName}']", Order.Atomic);
            }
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

            // A missing list name yields no columns. Otherwise only string columns of the chosen
            // list are offered.
            string[] stringColumnNames = (newListName.IsNullOrEmpty()) ? [] : DataHelper.GetListStringColumnNames(newListName);

            var columnNameField = GetField("COLUMN") as FieldDropdown;
            columnNameField.SetOptions(stringColumnNames);
        }
    }

    /// <summary>
    /// The PBGetListItemStringColumnIndexBlock is NOT USED ANYMORE. It is the "old" variant of PBGetListItemColumnIndexBlock.
    /// </summary>
    [BlockDescription("Not used anymore")]
    [TypeName("pb_get_listitem_string_column_index", "pb_get_listitem_string_column_index_2")]
    public class PBGetListItemStringColumnIndexBlock : ListBlock
    {
        public PBGetListItemStringColumnIndexBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            (bool showOnlyNonEmptyLists, bool showOnlyNonEmptyFields) = DataHelper.SplitData(data, true, true);

            // Only lists that contain string columns are offered. The two flags from the data
            // string control whether empty lists and empty fields are left out.
            Lists = DataHelper.GetListNamesContainingStringColumns(showOnlyNonEmptyLists, showOnlyNonEmptyFields);
            string selectedList = null;
            FieldDropdown listNameField;

            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
                listNameField = new FieldDropdown([]);
            }
            else
            {
                selectedList = Lists[0];
                listNameField = new FieldDropdown(Lists, selectedList);
            }

            listNameField.Control.SelectionChanged += OnListFieldSelectionChanged;

            Input input = AppendValueInput("INDEX")
                .SetCheck("Number")
                .AppendField(Loc("_General_FromList"))
                .AppendField(listNameField, "LIST")
                .AppendField(Loc("_General_InStringColumn"))
                .AppendFieldDropdown(DataHelper.GetListStringColumnNames(selectedList).ToDictionary(k => k, k => k), "COLUMN")
                .AppendField(Loc("_General_GetRow_"));

            SetColour(Constants.BlocksHueGetList);

            // Output is always a String
            SetOutput(true, "String");
            SetToolTip(Loc("_General_GetStringColumnInTheSpecifiedList_"));
        }

        /// Generates the code to retrieve the given column from the given item from the given list.
        /// That code looks like this: "data.<listName>[index].columnName".
        public override CodeInfo GenerateCode()
        {
            string index = Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";
            string listName = (string)GetFieldValue("LIST");
            string columnName = (string)GetFieldValue("COLUMN");

            // The empty string literal stands in for a missing list or column so the String-typed
            // output still receives a value.
            if (listName.IsNullOrEmpty() || columnName.IsNullOrEmpty())
            {
                return ("''", Order.Atomic);
            }

            // Names that are not identifiers use bracket access with single quotes, for example
            // data.Items[i]['first name'].
            if (NameHelper.IsValidIdentifierName(columnName))
            {
                return ($"data.{listName}[{index}].{columnName}", Order.Atomic);
            }
            else
            {
                return ($"data.{listName}[{index}]['{columnName}']", Order.Atomic);
            }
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

            string[] stringColumnNames = (newListName.IsNullOrEmpty()) ? [] : DataHelper.GetListStringColumnNames(newListName);

            var columnNameField = GetField("COLUMN") as FieldDropdown;
            columnNameField.SetOptions(stringColumnNames);
        }
    }
}
