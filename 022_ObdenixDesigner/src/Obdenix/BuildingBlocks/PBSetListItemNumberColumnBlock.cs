/*
 * Defines a statement block, marked as no longer used, that assigns a number to a number column of
 * the first or last row of a list and emits a Lua assignment. Only lists that DataHelper reports
 * as containing number columns are offered, and the COLUMN dropdown lists that list's number
 * columns. VALUE is always checked as Number, so a list change only has to refresh the column
 * options.
 */
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks;

[BlockDescription("Not used anymore - use pb_set_listitem_column_index instead")]
[TypeName("pb_set_listitem_number_column", "pb_set_listitem_number_column_2")]
public class PBSetListItemNumberColumnBlock : ListBlock
{
    public PBSetListItemNumberColumnBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
    {
        var (onlyValid, onlyNotReadOnly) = data.SplitData(true, true);
        // Only lists with at least one number column are offered, filtered by the two flags from
        // the data string.
        Lists = DataHelper.GetListNamesContainingNumberColumns(onlyValid, onlyNotReadOnly);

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

        AppendDummyInput()
            .AppendField(Loc("_General_InList"))
            .AppendField(listDropdown, "LIST")
            .AppendField(Loc("_General_InNumberColumn"))
            .AppendFieldDropdown(DataHelper.GetListNumberColumnNames(list).ToDictionary(k => k), "COLUMN")
            .AppendField(Loc("_General_Set2"))
            .AppendFieldDropdown(new OptionList
            {
                {Loc("_General_FirstRow"), "FIRST"},
                {Loc("_General_LastRow"), "LAST"}
            }, "INDEX");

        AppendValueInput("VALUE")
            .SetCheck("Number")
            .AppendField(Loc("_General_ToValue"));

        SetColour(Constants.BlocksHueSetList);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetNumberColumnInTheSpecifiedList_"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        var index = (string)GetFieldValue("INDEX");
        var column = (string)GetFieldValue("COLUMN");

        // If ValueToCode yields null for VALUE, "0" is written.
        var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.Atomic) ?? "0";

        if (string.IsNullOrEmpty(list) || string.IsNullOrEmpty(column))
        {
            return "-- !!! The block lacks the list !!!\n";
        }

        // INDEX is lowercased into the Lua member, so FIRST becomes ".first" and LAST becomes
        // ".last".
        return $"data.{list}.{index.ToLowerInvariant()}.{column} = {value}\n";
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // An empty or null list name gives an empty COLUMN dropdown instead of a DataHelper
        // lookup.
        var listName = (string)(GetField("LIST") as FieldDropdown).GetValue();
        var options = string.IsNullOrEmpty(listName) ? Array.Empty<string>() : DataHelper.GetListNumberColumnNames(listName);
        (GetField("COLUMN") as FieldDropdown).SetOptions(options);
    }
}
