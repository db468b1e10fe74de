/*
 * Defines a statement block, marked as no longer used, that assigns text to a string column of the
 * list row at a position given by a connected INDEX block. Lists are limited to those DataHelper
 * reports as having string columns, and the COLUMN dropdown holds that list's string columns.
 * VALUE is fixed to String, so the list handler only refreshes the column options.
 */
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks;

[BlockDescription("Not used anymore - use pb_set_listitem_column_index instead")]
[TypeName("pb_set_listitem_string_column_index", "pb_set_listitem_string_column_index_2")]
public class PBSetListItemStringColumnIndexBlock : ListBlock
{
    public PBSetListItemStringColumnIndexBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
    {
        var (onlyValid, onlyNotReadOnly) = data.SplitData(true, true);
        // Only lists with at least one string column are offered, filtered by the two flags from
        // the data string.
        Lists = DataHelper.GetListNamesContainingStringColumns(onlyValid, onlyNotReadOnly);

        string list = null;

        FieldDropdown listDropdown;
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false);
            listDropdown = new FieldDropdown();
        }
        else
        {
            list = Lists[0];
            listDropdown = new FieldDropdown(Lists, list);
        }
        // Attached in both branches, including when the list dropdown is empty.
        listDropdown.Control.SelectionChanged += OnListFieldSelectionChanged;

        AppendValueInput("INDEX")
            .AppendField(Loc("_General_InList"))
            .AppendField(listDropdown, "LIST")
            .AppendField(Loc("_General_InStringColumn"))
            .AppendFieldDropdown(DataHelper.GetListStringColumnNames(list).ToDictionary(k => k), "COLUMN")
            .AppendField(Loc("_General_SetRow_"));

        AppendValueInput("VALUE")
            .SetCheck("String")
            .AppendField(Loc("_General_ToValue"));

        SetColour(Constants.BlocksHueSetList);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetStringColumnInTheSpecifiedList_"));
    }

    public override CodeInfo GenerateCode()
    {
        // If ValueToCode yields null for INDEX, "0" is used as the row expression.
        var index = Blockx.Lua.ValueToCode(this, "INDEX", Order.Atomic) ?? "0";
        var list = (string)GetFieldValue("LIST");
        var column = (string)GetFieldValue("COLUMN");

        // If ValueToCode yields null for VALUE, the Lua empty string literal is written.
        var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.Atomic) ?? "''";

        if (string.IsNullOrEmpty(list) || string.IsNullOrEmpty(column))
        {
            return "-- !!! The block lacks the list !!!\n";
        }

        // Example: LIST L, COLUMN c, INDEX code i and VALUE code v give "data.L[i].c = v".
        return $"data.{list}[{index}].{column} = {value}\n";
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var listName = (string)(GetField("LIST") as FieldDropdown).GetValue();
        // An empty or null list name gives an empty COLUMN dropdown instead of a DataHelper
        // lookup.
        var options = string.IsNullOrEmpty(listName) ? Array.Empty<string>() : DataHelper.GetListStringColumnNames(listName);
        (GetField("COLUMN") as FieldDropdown).SetOptions(options);
    }
}
