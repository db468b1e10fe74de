/*
 * Statement block that removes from a list every item whose chosen column equals a value, emitted
 * as a Lua removeWhere call with a one-entry table. The list and column dropdowns feed
 * _selectedList and _selectedColumn through their selection handlers. GenerateCode reads those
 * fields, not the dropdown values, and uses the column's data type to pick a default when VALUE is
 * empty.
 */
using System;
using System.Linq;
using System.Text;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_remove_listitems_where")]
[BlockDescription("Not used anymore")]
public class PBRemoveListItemsWhereBlock : ListBlock
{
    /// <summary>
    /// Kept in step with the LIST and COLUMN dropdowns by the selection handlers, and read by
    /// GenerateCode.
    /// </summary>
    private string? _selectedList;
    private string? _selectedColumn;

    public PBRemoveListItemsWhereBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        Lists = DataHelper.GetListNames(true, true);

        // Indexing at 0 requires at least one list, and later at least one column in the first
        // list.
        _selectedList = Lists[0];
        FieldDropdown listNamesDropdown = new(Lists);
        listNamesDropdown.Control.SelectionChanged += OnListFieldSelectionChanged;

        var columns = DataHelper.GetListColumnNames(Lists[0]);
        _selectedColumn = columns[0];
        FieldDropdown columnField = new(columns);
        columnField.Control.SelectionChanged += OnColumnFieldSelectionChanged;

        _ = AppendDummyInput()
            .AppendField(Loc("_General_RemoveAllItemsFromList_1"))
            .AppendField(listNamesDropdown, "LIST");

        _ = AppendDummyInput()
            .AppendField(Loc("_General_WhereColumn"))
            .AppendField(columnField, "COLUMN");

        _ = AppendValueInput("VALUE")
            .SetCheck("String", "Number", "Boolean")
            .AppendField(Loc("_General_EqualsValue"), "TYPE");

        SetColour(Constants.BlocksHueListRelated);

        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_RemoveSelectedItemsFromList_"));
    }

    public override CodeInfo GenerateCode()
    {
        // First throws if the remembered column is not among the columns of the remembered list.
        var column = DataHelper.GetListColumns(_selectedList!).Where(c => c.Name == _selectedColumn).First();

        var value = new StringBuilder();
        var googSheetsValue = Blockx.Lua.ValueToCode(this, "VALUE", Order.Atomic);
        if (googSheetsValue != null)
        {
            value.Append(googSheetsValue);
        }
        else
        {
            // An empty VALUE input gets a default that depends on the column type. String gives
            // '', Number gives 0 and Boolean gives false. Any other type leaves the value empty.
            if (column.DataType == DataElementInfoTypes.String)
            {
                value.Append("'");
            }

            if (column.DataType == DataElementInfoTypes.Number)
            {
                value.Append("0");
            }
            else if (column.DataType == DataElementInfoTypes.Boolean)
            {
                value.Append("false");
            }

            if (column.DataType == DataElementInfoTypes.String)
            {
                value.Append("'");
            }
        }

        // The doubled braces produce literal Lua table braces. For example:
        // data.Orders.removeWhere({ Status='' }).
        return $"data.{_selectedList}.removeWhere" + $"({{ {_selectedColumn}={value} }})" + "\n";
    }

    private void OnListFieldSelectionChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        var list = (string?)((GetField("LIST") as FieldDropdown)!).GetValue();
        // Columns are reloaded only when the list really changes. An empty list name gives an
        // empty column dropdown.
        if (list != _selectedList)
        {
            _selectedList = list;
            var columns = list.IsNullOrEmpty() ? [] : DataHelper.GetListColumnNames(list);
            (GetField("COLUMN") as FieldDropdown)!.SetOptions(columns);
        }
    }

    private void OnColumnFieldSelectionChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        var comboBox = sender as System.Windows.Controls.ComboBox;
        // A SelectedIndex of -1 means nothing is selected, so the remembered column stays as it
        // was.
        if (comboBox!.SelectedIndex > -1)
        {
            var columnName = comboBox.SelectedValue as string;
            var column = DataHelper.GetListColumns(_selectedList!).Where(c => c.Name == columnName).First();
            _selectedColumn = column.Name;
        }
    }

    /// <summary>
    /// Empty on purpose: no field values are copied to the marker block.
    /// </summary>
    protected override void UpdateDynamicInputsForMarker(Block markerBlock)
    {
    }
}
